/*
 * Lets the user pick an order-cancel reason from toggle buttons in ButtonPanel. The buttons act as
 * a single-choice group: checking one copies its text into SelectedReason and unchecks the rest.
 * Each time the control becomes visible, every toggle is cleared. The close and cancel commands
 * and the reason properties are dependency properties, so the hosting view can bind them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PosAgent.UI.Controls;

public partial class PopupOrderCancel : UserControl
{
    // ✅ ClosePopupOrderCancelCommand 의존객체
    public static readonly DependencyProperty ClosePopupOrderCancelCommandProperty =
        DependencyProperty.Register("ClosePopupOrderCancelCommand", typeof(ICommand), typeof(PopupOrderCancel), new PropertyMetadata(null));

    // ✅ CancelOrderCommand 의존객체
    public static readonly DependencyProperty CancelOrderCommandProperty =
        DependencyProperty.Register("CancelOrderCommand", typeof(ICommand), typeof(PopupOrderCancel), new PropertyMetadata(null));

    // ✅ SelectedReason → 선택된 사유
    public static readonly DependencyProperty SelectedReasonProperty =
        DependencyProperty.Register("SelectedReason", typeof(string), typeof(PopupOrderCancel), new PropertyMetadata(""));

    // ✅ DirectInputText → 직접 입력한 사유
    public static readonly DependencyProperty DirectInputTextProperty =
        DependencyProperty.Register("DirectInputText", typeof(string), typeof(PopupOrderCancel), new PropertyMetadata(""));

    public PopupOrderCancel()
    {
        InitializeComponent();
        // 열릴 때마다 선택을 비운다 (ViewModel도 열 때 사유를 비운다).
        IsVisibleChanged += (_, _) =>
        {
            // Runs on both show and hide but acts only on show; setting IsChecked to false raises
            // Unchecked, not Checked, so SelectedReason is left as it was.
            if (IsVisible) foreach (var tb in ButtonPanel.Children.OfType<ToggleButton>()) tb.IsChecked = false;
        };
    }

    public ICommand ClosePopupOrderCancelCommand
    {
        get => (ICommand)GetValue(ClosePopupOrderCancelCommandProperty);
        set => SetValue(ClosePopupOrderCancelCommandProperty, value);
    }

    public ICommand CancelOrderCommand
    {
        get => (ICommand)GetValue(CancelOrderCommandProperty);
        set => SetValue(CancelOrderCommandProperty, value);
    }

    public string SelectedReason
    {
        get => (string)GetValue(SelectedReasonProperty);
        set => SetValue(SelectedReasonProperty, value);
    }

    public string DirectInputText
    {
        get => (string)GetValue(DirectInputTextProperty);
        set => SetValue(DirectInputTextProperty, value);
    }

    /// <summary>
    /// Handles the Checked event, so the code runs only when a button becomes checked.
    /// </summary>
    private void ToggleButton_Checked(object sender, RoutedEventArgs e)
    {
        // 1. 클릭된 버튼
        var clickedButton = sender as ToggleButton;
        // Ignores senders that are not toggle buttons.
        if (clickedButton == null) return;

        // 2. 클릭된 버튼에서 텍스트 가져와서 ViewModel에 반영
        if (clickedButton.Content is TextBlock tb)
        {
            SelectedReason = tb.Text;
        }
        else if (clickedButton.Content is string str)
        {
            SelectedReason = str;
        }

        // 3. 나머지 버튼들 체크 해제
        foreach (var child in ButtonPanel.Children)
        {
            // Skips the clicked button so it stays checked; unchecking the others raises
            // Unchecked, which does not re-enter this handler.
            if (child is ToggleButton toggleBtn && toggleBtn != clickedButton)
            {
                toggleBtn.IsChecked = false;
            }
        }
    }
}
