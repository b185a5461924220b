/*
 * Hosts a tab bar with order-list scroll buttons and passes tab, sorting, order-history and
 * pickup-all popup state between XAML bindings and the view model. Every bindable value is a
 * dependency property, and replacing SelectedTab recomputes two read-only flags from the new tab's
 * Prefix. Once loaded, the control searches OrderContentControl's visual tree for a ScrollViewer
 * and subscribes to its ScrollChanged event. From then on, the up and down buttons move the list
 * by at most one step, and each scroll refreshes which buttons are shown.
 */
using PosAgent.ViewModels.Common;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace PosAgent.UI.Views.Common;

public partial class FilterControl : UserControl
{
    /// <summary>
    /// Pixels moved per scroll-button click; both click handlers shrink it near an end so the
    /// offset stays within 0 to ScrollableHeight.
    /// </summary>
    private const double ScrollStep = 138d;

    public FilterControl()
    {
        InitializeComponent();
        // The ScrollViewer is found by walking the visual tree, so the search waits for Loaded
        // instead of running in the constructor.
        Loaded += (_, _) =>
        {
            AttachScrollViewerWatcher();
        };
    }

    /// <summary>
    /// No change callback is registered, so replacing the Tabs collection triggers nothing in this
    /// class.
    /// </summary>
    public static readonly DependencyProperty TabsProperty =
        DependencyProperty.Register(
            nameof(Tabs),
            typeof(ObservableCollection<FilterViewModel>),
            typeof(FilterControl),
            new PropertyMetadata(null));

    public ObservableCollection<FilterViewModel> Tabs
    {
        get => (ObservableCollection<FilterViewModel>)GetValue(TabsProperty);
        set => SetValue(TabsProperty, value);
    }

    /// <summary>
    /// The change callback recomputes IsInProgressTabSelected and IsPickupTabSelected each time the
    /// selected tab is replaced.
    /// </summary>
    public static readonly DependencyProperty SelectedTabProperty =
        DependencyProperty.Register(
            nameof(SelectedTab),
            typeof(FilterViewModel),
            typeof(FilterControl),
            new PropertyMetadata(null, OnSelectedTabChanged));

    public FilterViewModel SelectedTab
    {
        get => (FilterViewModel)GetValue(SelectedTabProperty);
        set => SetValue(SelectedTabProperty, value);
    }

    /// <summary>
    /// This and the other ICommand properties in this class are stored only for XAML bindings; no
    /// code here invokes any of them.
    /// </summary>
    public static readonly DependencyProperty TabChangedCommandProperty =
        DependencyProperty.Register(
            nameof(TabChangedCommand),
            typeof(ICommand),
            typeof(FilterControl),
            new PropertyMetadata(null));

    public ICommand TabChangedCommand
    {
        get => (ICommand)GetValue(TabChangedCommandProperty);
        set => SetValue(TabChangedCommandProperty, value);
    }

    public static readonly DependencyProperty FilterOrderByCommandProperty =
        DependencyProperty.Register(
            nameof(FilterOrderByCommand),
            typeof(ICommand),
            typeof(FilterControl),
            new PropertyMetadata(null));

    public ICommand FilterOrderByCommand
    {
        get => (ICommand)GetValue(FilterOrderByCommandProperty);
        set => SetValue(FilterOrderByCommandProperty, value);
    }

    public static readonly DependencyProperty IsFilterOrderByDescProperty =
        DependencyProperty.Register(
            nameof(IsFilterOrderByDesc),
            typeof(bool),
            typeof(FilterControl),
            new PropertyMetadata(false));

    public bool IsFilterOrderByDesc
    {
        get => (bool)GetValue(IsFilterOrderByDescProperty);
        set => SetValue(IsFilterOrderByDescProperty, value);
    }

    /// <summary>
    /// Each flag is true only when the new tab's Prefix equals its fixed string. A null new value
    /// gives false for both through the null-conditional, so clearing the selection resets both
    /// flags.
    /// </summary>
    private static void OnSelectedTabChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (FilterControl)d;
        var vm = e.NewValue as FilterViewModel;

        control.IsInProgressTabSelected = vm?.Prefix == "진행 중";
        control.IsPickupTabSelected = vm?.Prefix == "픽업 요청";
    }


    /// <summary>
    /// With private setters, the only writer of these two flags in this class is
    /// OnSelectedTabChanged; XAML can read them to switch the layout for those tabs.
    /// </summary>
    public bool IsInProgressTabSelected
    {
        get => (bool)GetValue(IsInProgressTabSelectedProperty);
        private set => SetValue(IsInProgressTabSelectedProperty, value);
    }

    public bool IsPickupTabSelected
    {
        get => (bool)GetValue(IsPickupTabSelectedProperty);
        private set => SetValue(IsPickupTabSelectedProperty, value);
    }

    public static readonly DependencyProperty IsInProgressTabSelectedProperty =
        DependencyProperty.Register(
            nameof(IsInProgressTabSelected),
            typeof(bool),
            typeof(FilterControl),
            new PropertyMetadata(false));

    public static readonly DependencyProperty IsPickupTabSelectedProperty =
        DependencyProperty.Register(
            nameof(IsPickupTabSelected),
            typeof(bool),
            typeof(FilterControl),
            new PropertyMetadata(false));

    public static readonly DependencyProperty LoadOrderHistoryCommandProperty =
        DependencyProperty.Register(
            nameof(LoadOrderHistoryCommand),
            typeof(ICommand),
            typeof(FilterControl),
            new PropertyMetadata(null));

    public ICommand LoadOrderHistoryCommand
    {
        get => (ICommand)GetValue(LoadOrderHistoryCommandProperty);
        set => SetValue(LoadOrderHistoryCommandProperty, value);
    }

    public static readonly DependencyProperty OpenCompletePickupAllCommandProperty =
        DependencyProperty.Register(
            nameof(OpenCompletePickupAllCommand),
            typeof(ICommand),
            typeof(FilterControl),
            new PropertyMetadata(null));

    public ICommand OpenCompletePickupAllCommand
    {
        get => (ICommand)GetValue(OpenCompletePickupAllCommandProperty);
        set => SetValue(OpenCompletePickupAllCommandProperty, value);
    }

    /// <summary>
    /// Neither the popup flag nor its message is written by this class, so whatever is bound to
    /// them decides when the popup opens and what it says.
    /// </summary>
    public static readonly DependencyProperty IsPopupCompletePickupAllProperty =
        DependencyProperty.Register(
            nameof(IsPopupCompletePickupAll),
            typeof(bool),
            typeof(FilterControl),
            new PropertyMetadata(false));

    public bool IsPopupCompletePickupAll
    {
        get => (bool)GetValue(IsPopupCompletePickupAllProperty);
        set => SetValue(IsPopupCompletePickupAllProperty, value);
    }

    public static readonly DependencyProperty CompletePickupAllMessageProperty =
        DependencyProperty.Register(
            nameof(CompletePickupAllMessage),
            typeof(string),
            typeof(FilterControl),
            new PropertyMetadata(string.Empty));

    public string CompletePickupAllMessage
    {
        get => (string)GetValue(CompletePickupAllMessageProperty);
        set => SetValue(CompletePickupAllMessageProperty, value);
    }

    public static readonly DependencyProperty CancelPopupCompletePickupAllCommandProperty =
        DependencyProperty.Register(
            nameof(CancelPopupCompletePickupAllCommand),
            typeof(ICommand),
            typeof(FilterControl),
            new PropertyMetadata(null));

    public ICommand CancelPopupCompletePickupAllCommand
    {
        get => (ICommand)GetValue(CancelPopupCompletePickupAllCommandProperty);
        set => SetValue(CancelPopupCompletePickupAllCommandProperty, value);
    }

    public static readonly DependencyProperty ConfirmPopupCompletePickupAllCommandProperty =
        DependencyProperty.Register(
            nameof(ConfirmPopupCompletePickupAllCommand),
            typeof(ICommand),
            typeof(FilterControl),
            new PropertyMetadata(null));

    public ICommand ConfirmPopupCompletePickupAllCommand
    {
        get => (ICommand)GetValue(ConfirmPopupCompletePickupAllCommandProperty);
        set => SetValue(ConfirmPopupCompletePickupAllCommandProperty, value);
    }

    /// <summary>
    /// Handling the tunnelling press on a toggle that is already checked stops the press from
    /// reaching it, so clicking the current tab again cannot uncheck it.
    /// </summary>
    private void ToggleButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is ToggleButton toggle && toggle.IsChecked == true)
            e.Handled = true;
    }

    /// <summary>
    /// The step is capped at the distance left to the bottom. With ScrollableHeight 300 and offset
    /// 250, remaining is 50, so the list moves 50 and lands exactly at the bottom.
    /// </summary>
    private void OrderScrollDownButton_Click(object sender, RoutedEventArgs e)
    {
        if (GetScrollViewer(OrderContentControl) is not ScrollViewer sv) return;

        // At the bottom, remaining is 0, so a click there leaves the offset unchanged.
        var remaining = sv.ScrollableHeight - sv.VerticalOffset;
        var amount = Math.Min(ScrollStep, remaining);

        sv.ScrollToVerticalOffset(sv.VerticalOffset + amount);

        UpdateScrollButtonsVisibility(sv);
    }

    private void OrderScrollUpButton_Click(object sender, RoutedEventArgs e)
    {
        if (GetScrollViewer(OrderContentControl) is not ScrollViewer sv) return;

        // The step is capped by the current offset. With offset 100, amount is 100 and the list
        // lands exactly at the top; with offset 500, it moves 138 to 362.
        var amount = Math.Min(ScrollStep, sv.VerticalOffset);
        sv.ScrollToVerticalOffset(sv.VerticalOffset - amount);

        UpdateScrollButtonsVisibility(sv);
    }

    /// <summary>
    /// Depth-first search that returns o itself when it is a ScrollViewer, otherwise the first one
    /// found among its descendants in child order. It returns null when none exists, and each
    /// caller then does nothing.
    /// </summary>
    public static ScrollViewer? GetScrollViewer(DependencyObject o)
    {
        if (o is ScrollViewer viewer)
            return viewer;

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
        {
            var child = VisualTreeHelper.GetChild(o, i);
            var sv = GetScrollViewer(child);
            if (sv != null)
                return sv;
        }

        return null;
    }

    private void AttachScrollViewerWatcher()
    {
        // If no ScrollViewer is found at load, no handler is attached and the buttons keep the
        // visibility set in XAML.
        if (GetScrollViewer(OrderContentControl) is ScrollViewer sv)
        {
            sv.ScrollChanged += ScrollViewer_ScrollChanged;
            UpdateScrollButtonsVisibility(sv);
        }
    }

    /// <summary>
    /// Keeps the buttons in step with every scroll, including ones made by the wheel or by a
    /// content change, not only by the two buttons.
    /// </summary>
    private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (sender is ScrollViewer sv)
            UpdateScrollButtonsVisibility(sv);
    }

    private void UpdateScrollButtonsVisibility(ScrollViewer scrollViewer)
    {
        // Hidden rather than Collapsed keeps each button's space in the layout. When the content
        // fits, ScrollableHeight and offset are both 0, so both buttons are hidden.
        ScrollDownButton.Visibility = scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight ? Visibility.Hidden : Visibility.Visible;
        ScrollUpButton.Visibility = scrollViewer.VerticalOffset <= 0 ? Visibility.Hidden : Visibility.Visible;
    }
}
