/*
 * Code-behind for a product option page. It takes its OptionViewModel from the app's service
 * provider and shows the view model's toast messages. It also handles purely visual interactions.
 * A group of toggle buttons works as a single-choice set that always keeps one button checked. Two
 * pairs of buttons scroll the option group list or the content area, and a recursive visual-tree
 * search finds the ScrollViewer inside each control.
 */
using PosAgent.Core;
using PosAgent.Models.Setting;
using PosAgent.Models.View;
using PosAgent.ViewModels.Product;
using PosAgent.ViewModels.Setting;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Application = System.Windows.Application;
using ComboBox = System.Windows.Controls.ComboBox;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Linq;

namespace PosAgent.UI.Views.Product
{
    /// <summary>
    /// OptionPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OptionPage : Page
    {
        private readonly OptionViewModel _viewModel;
        /// <summary>
        /// Pixel distance that one content scroll button press moves, cut short at the top or
        /// bottom edge.
        /// </summary>
        private const double ContentScrollStep = 186;
        public OptionPage()
        {
            InitializeComponent();
            _viewModel = App.ServiceProvider.GetRequiredService<OptionViewModel>();
            DataContext = _viewModel;
            _viewModel.SetToastMessage += info =>
            {
                ToastMessageControl.Show(info);
            };
        }
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // 다른 모든 버튼을 Unchecked 상태로 만듦
            foreach (var child in ToggleButtonGroupContainer.Children)
            {
                // Unchecking the other buttons fires ToggleButton_Unchecked for each of them, but
                // the sender is still checked at that moment, so the count there is at least one
                // and nothing is rechecked.
                if (child is ToggleButton toggleButton && toggleButton != sender)
                {
                    toggleButton.IsChecked = false;
                }
            }
        }
        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // 하나는 반드시 체크되어 있어야 하므로 체크된 버튼 수를 확인
            int checkedCount = 0;
            // The count only reaches zero when the user clicks the already checked button itself,
            // and rechecking it keeps one button selected.
            foreach (var child in ToggleButtonGroupContainer.Children)
            {
                if (child is ToggleButton toggleButton)
                {
                    if (toggleButton.IsChecked == true)
                        checkedCount++;
                }
            }

            // 체크된 것이 하나도 없다면 사용자가 방금 체크 해제한 버튼을 다시 체크
            if (checkedCount == 0)
            {
                if (sender is ToggleButton ctrl)
                {
                    ctrl.IsChecked = true;
                }
            }
        }

       
        private void ScrollUpButton_Click(object sender, RoutedEventArgs e)
        {
            var scrollViewer = GetScrollViewer(OptionGroupListBox);
            // LineUp and LineDown use the ScrollViewer's own line step, unlike the content
            // buttons, which use ContentScrollStep.
            scrollViewer?.LineUp();
        }

        private void ScrollDownButton_Click(object sender, RoutedEventArgs e)
        {
            var scrollViewer = GetScrollViewer(OptionGroupListBox);
            scrollViewer?.LineDown();
        }

        /// <summary>
        /// Depth-first search that returns the object itself if it is a ScrollViewer, otherwise the
        /// first ScrollViewer among its visual descendants, or null if there is none.
        /// </summary>
        public static ScrollViewer GetScrollViewer(DependencyObject o)
        {
            if (o is ScrollViewer sv) return sv;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);
                var result = GetScrollViewer(child);
                if (result != null) return result;
            }
            return null;
        }

        private void ContentScrollUpButton_Click(object sender, RoutedEventArgs e)
        {
            var scrollViewer = GetScrollViewer(ContentScrollViewer);
            if (scrollViewer != null)
            {
                // Clamping to the current offset stops at the top: at offset 100 the distance is
                // 100, not 186, so the new offset is 0.
                var distance = Math.Min(ContentScrollStep, scrollViewer.VerticalOffset);
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - distance);
            }
        }

        private void ContentScrollDownButton_Click(object sender, RoutedEventArgs e)
        {
            var scrollViewer = GetScrollViewer(ContentScrollViewer);
            if (scrollViewer != null)
            {
                // Room left below the view: with ScrollableHeight 500 and offset 400 the step
                // shrinks to 100, so the view stops exactly at the bottom.
                var bottomDistance = scrollViewer.ScrollableHeight - scrollViewer.VerticalOffset;
                var distance = Math.Min(ContentScrollStep, bottomDistance);
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + distance);
            }
        }
    }
}
