/*
 * Shows a small window that restores the main window when clicked and can flash a pulsing badge
 * for new orders. Instance hands out one window and replaces it after it closes. The window's
 * position is read from RegistryUtil at construction and written back after each drag. A left
 * press records its point and captures the mouse. Moving past the system drag distance turns the
 * press into a DragMove, after which the window is clamped into the work area and saved; releasing
 * without that move brings back the main window and hides this one.
 */
using System;
using System.Windows;
using System.Windows.Input;

using PosAgent.Core.Utils;
namespace PosAgent.UI.Views.Common;
public partial class FloatingWindow : Window
{
    /// <summary>
    /// Shared window returned by Instance; the Closed handler resets it to null.
    /// </summary>
    private static FloatingWindow? _instance;

    private const string RegistryKey_Left = "floating_window_left";
    private const string RegistryKey_Top = "floating_window_top";

    private Point _mouseDownPos;
    private bool _isMouseDown = false;
    private bool _isDragging = false;

    public static FloatingWindow Instance
    {
        get
        {
            // A window that is closed or not yet loaded is replaced by a new one.
            if (_instance == null || !_instance.IsLoaded)
            {
                _instance = new FloatingWindow();
                _instance.Closed += (s, e) => _instance = null; // 참조 제거
            }

            return _instance;
        }
    }
    public FloatingWindow()
    {
        InitializeComponent();

        // The saved position is used only if both keys exist and both parse as doubles; otherwise
        // the default placement below applies.
        if (RegistryUtil.TryGetValue(RegistryKey_Left, out var left)
            && RegistryUtil.TryGetValue(RegistryKey_Top, out var top)
            && double.TryParse(left, out var l)
            && double.TryParse(top, out var t))
        {
            this.Left = l;
            this.Top = t;
        }
        else
        {
            // Default is 100 px in from the work area's right edge and 100 px below its top; with
            // Right 1920 and Width 80, Left is 1740.
            Left = SystemParameters.WorkArea.Right - this.Width - 100;
            Top = SystemParameters.WorkArea.Top + 100;
        }
    }

    public void ShowNewOrderBadge()
    {
        if (NewOrderIndicator != null)
            NewOrderIndicator.Visibility = Visibility.Visible;

        // Fades Overlay's opacity from 0 to 0.5 and back every 500 ms each way, without end. A
        // second call replaces the running animation rather than stacking another.
        var animation = new System.Windows.Media.Animation.DoubleAnimation
        {
            From = 0.0,
            To = 0.5,
            AutoReverse = true,
            Duration = TimeSpan.FromMilliseconds(500),
            RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever
        };
        Overlay.BeginAnimation(OpacityProperty, animation);
    }

    public void HideNewOrderBadge()
    {
        if (NewOrderIndicator != null)
            NewOrderIndicator.Visibility = Visibility.Collapsed;
        // Passing null removes the animation, so Overlay returns to its non-animated opacity.
        Overlay.BeginAnimation(OpacityProperty, null);
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Capturing the mouse keeps move and release events coming to this window even when the
        // pointer leaves it before the button is released.
        _mouseDownPos = e.GetPosition(this);
        _isMouseDown = true;
        _isDragging = false;
        CaptureMouse();
    }

    private void Window_MouseMove(object sender, MouseEventArgs e)
    {
        if (_isMouseDown && !_isDragging)
        {
            var currentPos = e.GetPosition(this);
            var diff = currentPos - _mouseDownPos;

            // Either axis alone can start the drag. With a minimum distance of 4, a move of 5 px
            // sideways and 0 px down is enough.
            if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                _isDragging = true;
                ReleaseMouseCapture();  // 캡처 해제
                DragMove();             // 드래그 시작
                // DragMove returns once the button is released, and its move loop takes that
                // release: the drag ends here.
                Window_MouseLeftButtonUp(this, null);
            }
        }
    }

    private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Without a recorded press there is nothing to finish, so a second call after the drag has
        // already ended is ignored.
        if (!_isMouseDown) return;

        ReleaseMouseCapture();
        _isMouseDown = false;

        // Treated as a click: the main window is restored, centred, brought to the front, and the
        // badge is cleared as this window hides.
        if (!_isDragging)
        {
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.WindowState = WindowState.Normal;
            Application.Current.MainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Application.Current.MainWindow.Activate();
            this.Hide();   
            HideNewOrderBadge();
        }
        else
        {
            double screenLeft = SystemParameters.WorkArea.Left;
            double screenTop = SystemParameters.WorkArea.Top;
            double screenRight = SystemParameters.WorkArea.Right;
            double screenBottom = SystemParameters.WorkArea.Bottom;

            // Left and top are clamped before right and bottom, so a window wider or taller than
            // the work area ends up aligned to the right or bottom edge. With Right 1920, Left
            // 1900 and Width 80, Left becomes 1840.
            if (this.Left < screenLeft)
                this.Left = screenLeft;

            if (this.Top < screenTop)
                this.Top = screenTop;

            if (this.Left + this.Width > screenRight)
                this.Left = screenRight - this.Width;

            if (this.Top + this.Height > screenBottom)
                this.Top = screenBottom - this.Height;

            // Stored as strings and read back with double.TryParse in the constructor on the next
            // start.
            RegistryUtil.SetValue(RegistryKey_Left, this.Left.ToString());
            RegistryUtil.SetValue(RegistryKey_Top, this.Top.ToString());


        }

        // Cleared on both paths so the next press starts as a possible click.
        _isDragging = false;
    }
}
