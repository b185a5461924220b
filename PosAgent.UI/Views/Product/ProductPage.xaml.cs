/*
 * Code-behind for the product page. The view model comes from the service provider, becomes the
 * DataContext and forwards its toast requests to the page's toast control. Toggle buttons in
 * ToggleButtonGroupContainer act as a group where checking one unchecks the rest and the last
 * checked one cannot be unchecked. Arrow buttons scroll the category list line by line and move
 * the content area by a fixed step clamped to its range. Unlike the order history page, nothing is
 * reloaded when the page becomes visible.
 */
using PosAgent.UI.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Extensions.DependencyInjection;
using PosAgent.ViewModels.Product;

namespace PosAgent.UI.Views.Product
{
    /// <summary>
    /// ProductPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProductPage : Page
    {
        #region < Field >

        private readonly ProductViewModel _viewModel;
        
        /// <summary>
        /// Evaluates to 186 pixels per click of the content scroll buttons.
        /// </summary>
        private const double ContentScrollStep = 150+18+18;
        
        #endregion


        #region < Constructor >

        public ProductPage()
        {
            InitializeComponent();
            
            // Throws if ProductViewModel is not registered with the service provider.
            _viewModel = App.ServiceProvider.GetRequiredService<ProductViewModel>();
            this.DataContext = _viewModel;
            
            _viewModel.SetToastMessage += info => ToastMessageControl.Show(info);
        }

        #endregion
        
        #region < Events >

        /// <summary>
        /// Unchecks every other ToggleButton child of the container. Those unchecks raise
        /// ToggleButton_Unchecked, which finds this button checked and does not undo them.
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
        /// If no ToggleButton child remains checked, the sender is checked again, so clicking the
        /// checked button cannot leave the group empty.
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

        /// <summary>
        /// Scrolls the category list rather than the content area; GetScrollViewer reaches the
        /// ScrollViewer inside the list's template.
        /// </summary>
        private void ScrollUpButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer? scrollViewer = GetScrollViewer(CategoryListBox);
            scrollViewer?.LineUp();
        }

        private void ScrollDownButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer? scrollViewer = GetScrollViewer(CategoryListBox);
            scrollViewer?.LineDown();
        }

        /// <summary>
        /// Returns o if it is a ScrollViewer, otherwise the first one found depth-first among its
        /// visual descendants, or null.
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
                // Example: with offset 100, distance is min(186, 100) = 100 and the view stops at
                // 0.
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
                // Example: ScrollableHeight 500 and offset 400 leave 100, so the move is 100
                // rather than 186 and ends at the bottom.
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + distance);
            }
        }
        #endregion
    }
}
