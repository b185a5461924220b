/*
 * Colors one order card from the text already displayed in it. The border, the order number
 * header, the order source badge and the status text are recolored from application brush
 * resources whenever IsSelected changes or a new DataContext arrives. UpdateUIState is the single
 * entry point for both triggers and runs the four update steps. Each step reads a TextBlock's Text
 * and picks brushes by matching fixed Korean phrases. Because the colors depend on displayed text,
 * the text must be bound before the update runs, which is why the DataContext path is deferred
 * through the dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PosAgent.UI.Views.Order
{
    public partial class OrderItemControl : UserControl
    {
        #region < Constructor >

        public OrderItemControl()
        {
            InitializeComponent();
            this.DataContextChanged += OrderItemControl_DataContextChanged;
        }
        
        // DataContext가 할당될 때 UI 상태를 명시적으로 업데이트
        private void OrderItemControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Queued at Loaded priority, which the dispatcher runs after pending data binding
            // work. This way the TextBlocks hold the new item's text when UpdateUIState reads
            // them; a direct call could see the text as it was before the bindings updated.
            this.Dispatcher.BeginInvoke(new Action(() => 
            {
                UpdateUIState();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        #endregion


        #region < DependencyProperty >

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        
        /// <summary>
        /// Defaults to false; every change runs OnIsSelectedChanged, so the card's colors follow
        /// selection whether it is set from a binding or from code.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
                nameof(IsSelected),
                typeof(bool),
                typeof(OrderItemControl),
                new PropertyMetadata(false, OnIsSelectedChanged));
        
        // 속성 변경 시 UI를 업데이트하는 정적 메서드
        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered only on OrderItemControl.
            var control = (OrderItemControl)d;
            control.UpdateUIState();
        }
        
        // 통합 UI 상태 업데이트 메서드
        private void UpdateUIState()
        {
            // Each step reads only the current IsSelected and the displayed text, so repeated
            // calls for the same state give the same colors.
            UpdateBorderBrush(IsSelected);
            UpdateOrderNoSection(IsSelected);
            UpdateOrderWhereSection(IsSelected);
            UpdateOrderStatusColor();
        }
        
        private void UpdateBorderBrush(bool isSelected)
        {
            // FindResource throws if a key is missing from the application resources; brushes are
            // looked up again on every call.
            Brush borderBrush = (Brush)Application.Current.FindResource("GR900Brush");
            OrderItemBorder.BorderBrush = isSelected ? borderBrush : Brushes.Transparent;
        }
        
        // 주문번호 할 업데이트 함수
        private void UpdateOrderNoSection(bool isSelected)
        {
            // Both brushes are fetched up front because every branch below uses at least one of
            // them for the order number.
            Brush whiteBrush = (Brush)Application.Current.FindResource("WhiteBrush");
            Brush blackBrush = (Brush)Application.Current.FindResource("GR800Brush");

            // Branch order matters. "고객 요청 완료" and "라이더 픽업 완료" also end with "완료", so they are
            // tested before the general "완료" branch and get the grey pair instead of white. "픽업
            // 예정" does not end with "픽업", so it reaches the third branch. Text matching none of
            // the phrases, including empty text, falls through to the pink pair at the end.
            if (TimeDescriptionText.Text == "주문 접수 필요" )
            {
                OrderNoText.Foreground = isSelected ? whiteBrush : blackBrush;
                UpsideBorder.Background = isSelected ? 
                    (Brush)Application.Current.FindResource("Red300Brush") : 
                    (Brush)Application.Current.FindResource("Red100Brush");
            }
            else if (TimeDescriptionText.Text.EndsWith("픽업"))
            {
                OrderNoText.Foreground = isSelected ? whiteBrush : blackBrush;
                UpsideBorder.Background = isSelected ? 
                    (Brush)Application.Current.FindResource("Blue300Brush") : 
                    (Brush)Application.Current.FindResource("Blue100Brush");
            }
            else if (TimeDescriptionText.Text.EndsWith("고객 요청 완료") || TimeDescriptionText.Text.EndsWith("라이더 픽업 완료") || TimeDescriptionText.Text.EndsWith("픽업 예정"))
            {
                OrderNoText.Foreground = isSelected ? whiteBrush : blackBrush;
                UpsideBorder.Background = isSelected ? 
                    (Brush)Application.Current.FindResource("GR700Brush") : 
                    (Brush)Application.Current.FindResource("GR300Brush");
            }
            else if (TimeDescriptionText.Text.EndsWith("완료"))
            {
                // Unlike the other branches, the order number stays GR800Brush whether or not the
                // card is selected, and the header is white when unselected.
                OrderNoText.Foreground = blackBrush;
                UpsideBorder.Background = isSelected ? 
                    (Brush)Application.Current.FindResource("GR100Brush") : 
                    whiteBrush;
            }
            else
            {
                OrderNoText.Foreground = isSelected ? whiteBrush : blackBrush;
                UpsideBorder.Background = isSelected ? 
                    (Brush)Application.Current.FindResource("Pink500Brush") : 
                    (Brush)Application.Current.FindResource("Pink100Brush");
            }
        }  
        
        // 앱오더, 키오스크, 포스 주문 구분 업데이트 
        private void UpdateOrderWhereSection(bool isSelected)
        {
            // Selected badges get a light background with colored text; unselected badges get a
            // saturated background with white text. Any other source text hits default and keeps
            // whatever brushes the badge already had, which may come from an earlier update.
            switch (OrderWhereText.Text)
            {
                case "앱오더":
                    OrderWhereText.Foreground = isSelected ? 
                        (Brush)Application.Current.FindResource("Pink500Brush") : 
                        (Brush)Application.Current.FindResource("WhiteBrush");
                    OrderWhereButton.Background = isSelected ? 
                        (Brush)Application.Current.FindResource("Pink100Brush") : 
                        (Brush)Application.Current.FindResource("Pink500Brush");
                    break;
                    
                case "키오스크":
                    OrderWhereText.Foreground = isSelected ? 
                        (Brush)Application.Current.FindResource("Green500Brush") : 
                        (Brush)Application.Current.FindResource("WhiteBrush");
                    OrderWhereButton.Background = isSelected ? 
                        (Brush)Application.Current.FindResource("Green100Brush") : 
                        (Brush)Application.Current.FindResource("Green300Brush");
                    break;
                    
                case "포스":
                    OrderWhereText.Foreground = isSelected ? 
                        (Brush)Application.Current.FindResource("Blue500Brush") : 
                        (Brush)Application.Current.FindResource("WhiteBrush");
                    OrderWhereButton.Background = isSelected ? 
                        (Brush)Application.Current.FindResource("Blue100Brush") : 
                        (Brush)Application.Current.FindResource("Blue300Brush");
                    break;

                default:
                    break;
            }
        }
        
        // 주문 상태 색상 업데이트 함수
        private void UpdateOrderStatusColor()
        {
            string statDesc = OrderStatusText.Text;
        
            // Reset first, so a card whose status no longer reports elapsed time falls back to
            // GR800Brush instead of keeping an earlier warning color.
            OrderStatusText.Foreground = (Brush)Application.Current.FindResource("GR800Brush");
            
            if (statDesc.Contains("경과"))
            {
                // Only digits at the very start of the text are taken: "15분 경과" yields "15". Text
                // starting with any other character yields an empty string, which fails to parse
                // and keeps the default color.
                var numericPart = new string(statDesc.TakeWhile(char.IsDigit).ToArray());
                if (int.TryParse(numericPart, out int value))
                {
                    // Minute rule: 1 to 29 gives orange (15분 → orange), 30 and up gives red (45분 →
                    // red), and 0 keeps the default. The minute test comes first, so text
                    // containing both "분" and "시간" follows the minute rule.
                    if (statDesc.Contains("분"))
                    {
                        if (value >= 1 && value <= 29)
                        {
                            OrderStatusText.Foreground = (Brush)Application.Current.FindResource("Orange500Brush");
                            return;
                        }
                        if (value >= 30)
                        {
                            OrderStatusText.Foreground = (Brush)Application.Current.FindResource("Red500Brush");
                            return;
                        }	
                    }
                    else if (statDesc.Contains("시간"))
                    {
                        // Any hour count that parses turns the text red.
                        OrderStatusText.Foreground = (Brush)Application.Current.FindResource("Red500Brush");
                    }
                }
            }
        }

        #endregion
    }
}
