/*
 * Hosts the order list, bound to the view model returned by OrderListViewModel.Instance(), and
 * adds two view behaviors. A click can deselect the selected order, or clear the selection by
 * hitting empty space. Resizing spreads items evenly across the width of the list's WrapPanel.
 */
using PosAgent.ViewModels.Order;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PosAgent.UI.Views.Order
{
    /// <summary>
    /// OrderListControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OrderListControl : UserControl
    {
        #region < Field >

        private readonly OrderListViewModel _viewModel;

        #endregion


        #region < Constructor >

        public OrderListControl()
        {
            InitializeComponent();

            // Taken from Instance() rather than from the service provider used by the pages.
            _viewModel = OrderListViewModel.Instance();
            this.DataContext = _viewModel;
        }

        #endregion
        
        
        /// <summary>
        /// Runs in the preview phase, before the ListBox handles the click. A click on empty space
        /// clears the selection. A click on the selected item unselects it and sets Handled so the
        /// ListBox does not select it again. A click on an unselected item is left to the ListBox.
        /// </summary>
        private void OrderListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 클릭 위치에서 ListBoxItem을 찾기
            var source = e.OriginalSource as DependencyObject;
            var item = ItemsControl.ContainerFromElement(OrderListBox, source) as ListBoxItem;
        
            if (item == null)
            {
                // 빈 공간을 클릭한 경우
                OrderListBox.SelectedItem = null;
                return;
            }

            // 이미 선택된 항목을 다시 클릭한 경우
            if (item.IsSelected)
            {
                item.IsSelected = false;
                e.Handled = true;
            }
        }
        
        private void OrderListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var wrapPanel = FindVisualChild<WrapPanel>(OrderListBox);
            if (wrapPanel != null)
            {
                // 최소 너비 216
                double itemMinWidth = 216.0;
                
                // 가로에 배치가 될 수 있는 아이템의 개수 구하기 
                double availableWidth = e.NewSize.Width;
                // Example: width 700 gives 700 / 216 = 3.24, truncated to 3 per row, so each item
                // is 700 / 3 - 1 ≈ 232.3 wide. Width 150 gives 0, raised to 1, for one item 149
                // wide. Subtracting 1 keeps a full row just under the available width so the last
                // item does not wrap.
                int maxItemsPerRow = (int)(availableWidth / itemMinWidth);

                // 최소값 확보 (최소 1개는 들어가야 하므로)
                maxItemsPerRow = Math.Max(maxItemsPerRow, 1);

                // 양쪽 여백 확보를 위한 간격 
                double itemWidth = (availableWidth) / maxItemsPerRow - 1;

                // WrapPanel의 ItemWidth 설정을 동적으로 조정
                wrapPanel.ItemWidth = itemWidth;
            }
        }
        
        /// <summary>
        /// Pre-order depth-first search: each child is tested before its own children, so the first
        /// match in child order wins. Returns null when nothing matches, in which case ItemWidth is
        /// left untouched.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T typedChild)
                    return typedChild;

                var childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }
    }
}
