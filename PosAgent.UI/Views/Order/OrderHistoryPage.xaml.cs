/*
 * Code-behind for the order history page. It takes its view model from the application's service
 * provider, sets it as DataContext, and forwards the view model's toast requests to the page's
 * toast control. Each time the page becomes visible, it reloads orders for the view model's
 * SearchDate. The other handlers are view-only: a toggle button group where checking one unchecks
 * the rest, a date input that opens the picker through the view model's command, and buttons that
 * scroll the order list and the content area.
 */
using Microsoft.Extensions.DependencyInjection;
using PosAgent.UI.Controls;
using PosAgent.ViewModels.Order;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace PosAgent.UI.Views.Order
{
    /// <summary>
    /// OrderHistoryPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OrderHistoryPage : Page
    {
        #region < Field >

        /// <summary>
        /// Resolved once in the constructor; the same instance is the DataContext and the source of
        /// toast events.
        /// </summary>
        private readonly OrderHistoryViewModel _viewModel;
        
        /// <summary>
        /// Pixels moved per click of the content scroll buttons; each move is clamped to the
        /// remaining scroll range.
        /// </summary>
        private const double ContentScrollStep = 200;
        
        #endregion


        #region < Constructor >

        public OrderHistoryPage()
        {
            InitializeComponent();
            
            // GetRequiredService throws if OrderHistoryViewModel is not registered, so the page
            // cannot be built without it.
            _viewModel = App.ServiceProvider.GetRequiredService<OrderHistoryViewModel>();
            this.DataContext = _viewModel;
            
            _viewModel.SetToastMessage += info => ToastMessageControl.Show(info);
            // 보일 때마다 (주문 내역 버튼, 좌측 메뉴) 고른 날의 주문을 다시 불러온다
            IsVisibleChanged += (_, e) => { if ((bool)e.NewValue) _ = _viewModel.LoadOrdersAsync(_viewModel.SearchDate); };
        }

        #endregion
        
        #region < Events >

        /// <summary>
        /// Makes the buttons in ToggleButtonGroupContainer act as a radio group: checking one
        /// unchecks every other ToggleButton child. Each of those unchecks raises
        /// ToggleButton_Unchecked, which counts the newly checked button and so leaves them
        /// unchecked.
        /// </summary>
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleButton checkedButton)
            {
                var children = ToggleButtonGroupContainer?.Children;
                if (children == null)
                    return;

                foreach (var child in children)
                {
                    if (child is ToggleButton toggleButton && toggleButton != checkedButton)
                    {
                        toggleButton.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the group from ending with nothing checked: if no ToggleButton child is checked
        /// after an uncheck, the sender is checked again. Clicking the only checked button
        /// therefore leaves it checked.
        /// </summary>
        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            int checkedCount = 0;
            var children = ToggleButtonGroupContainer?.Children;
            if (children != null)
            {
                foreach (var child in children)
                {
                    if (child is ToggleButton toggleButton && toggleButton.IsChecked == true)
                        checkedCount++;
                }
            }

            if (checkedCount == 0)
            {
                if (sender is ToggleButton toggleButton)
                    toggleButton.IsChecked = true;
            }
        }
        
        #endregion


        #region < Methods >

        /// <summary>
        /// Opens the date picker when the input box is pressed, going through CanExecute so a
        /// disabled command does nothing; if the DataContext is not an OrderHistoryViewModel the
        /// press is ignored.
        /// </summary>
        private void InputBoxWithIcon_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is OrderHistoryViewModel viewModel && viewModel.OpenPopupDatePickerCommand.CanExecute(null))
            {
                viewModel.OpenPopupDatePickerCommand.Execute(null);
            }
        }
        
        private void ScrollUpButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer? scrollViewer = GetScrollViewer(OrderListBox);
            scrollViewer?.LineUp();
        }

        private void ScrollDownButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer? scrollViewer = GetScrollViewer(OrderListBox);
            scrollViewer?.LineDown();
        }

        /// <summary>
        /// Depth-first search of the visual tree: returns o itself if it is a ScrollViewer,
        /// otherwise the first ScrollViewer found among its descendants in child order, or null if
        /// none exists or no visual children have been created yet.
        /// </summary>
        public static ScrollViewer? GetScrollViewer(DependencyObject o)
        {
            if (o is ScrollViewer viewer)
                return viewer;

            int childrenCount = VisualTreeHelper.GetChildrenCount(o);
            for (int i = 0; i < childrenCount; i++)
            {
                ScrollViewer? result = GetScrollViewer(VisualTreeHelper.GetChild(o, i));
                if (result != null)
                    return result;
            }

            return null;
        }
        
        private void ContentScrollUpButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer? scrollViewer = GetScrollViewer(ContentScrollViewer);
            if (scrollViewer != null)
            {
                // 현재 오프셋보다 작은 거리만큼만 이동 (상단 경계 보정)
                var distance = Math.Min(ContentScrollStep, scrollViewer.VerticalOffset);
                // Example: at offset 150 with a step of 200, distance is 150 and the view lands at
                // 0 rather than at a negative offset.
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - distance);
            }
        }

        private void ContentScrollDownButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer? scrollViewer = GetScrollViewer(ContentScrollViewer);
            if (scrollViewer != null)
            {
                // 남은 스크롤 가능 영역보다 더 가질 못하도록 보정
                var remaining = scrollViewer.ScrollableHeight - scrollViewer.VerticalOffset;
                var distance = Math.Min(ContentScrollStep, remaining);
                // Example: ScrollableHeight 1000 and offset 900 give remaining 100, so the move is
                // 100 and ends at the bottom rather than at 1100.
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + distance);
            }
        }
        
        #endregion

    }
}
