/*
 * Reject-reason popup: a panel of toggle buttons acts as a single-choice list, and the label of
 * the chosen button goes into SelectedReason. Choosing the "직접입력" option reveals a free-text box.
 * That text is capped at 30 text elements and copied into DirectInputText when the box loses
 * focus. Each time the control becomes visible, the toggles, the text box and the free-text area
 * are reset. The close and reject commands are held as dependency properties for the markup to
 * bind; nothing here invokes them.
 */
using System.Windows;
using System.Windows.Controls;

namespace PosAgent.UI.Controls
{
    public partial class PopupOrderReject : UserControl
    {

        // 의존성 프로퍼티 등록
        public static readonly DependencyProperty ClosePopupOrderRejectCommandProperty =
            DependencyProperty.Register("ClosePopupOrderRejectCommand", typeof(System.Windows.Input.ICommand), typeof(PopupOrderReject));

        public System.Windows.Input.ICommand ClosePopupOrderRejectCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(ClosePopupOrderRejectCommandProperty);
            set => SetValue(ClosePopupOrderRejectCommandProperty, value);
        }





        // 주문 거절 커맨드
        public static readonly DependencyProperty RejectOrderCommandProperty =
            DependencyProperty.Register("RejectOrderCommand", typeof(System.Windows.Input.ICommand), typeof(PopupOrderReject));

        public System.Windows.Input.ICommand RejectOrderCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(RejectOrderCommandProperty);
            set => SetValue(RejectOrderCommandProperty, value);
        }


        // 통합된 거절 사유
        public static readonly DependencyProperty SelectedReasonProperty =
            DependencyProperty.Register("SelectedReason", typeof(string), typeof(PopupOrderReject), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Set from the label of the checked button in ToggleButton_Checked; it stays an empty
        /// string until a button is checked.
        /// </summary>
        public string SelectedReason
        {
            get => (string)GetValue(SelectedReasonProperty);
            set => SetValue(SelectedReasonProperty, value);
        }

        // 직접입력 텍스트
        public static readonly DependencyProperty DirectInputTextProperty =
            DependencyProperty.Register("DirectInputText", typeof(string), typeof(PopupOrderReject), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Updated only from InputTextBox_LostFocus, so while the user is typing it still holds the
        /// previously committed text.
        /// </summary>
        public string DirectInputText
        {
            get => (string)GetValue(DirectInputTextProperty);
            set => SetValue(DirectInputTextProperty, value);
        }

        public PopupOrderReject()
        {
            InitializeComponent();
            // 열릴 때마다 선택과 입력을 비운다 (ViewModel도 열 때 사유를 비운다).
            IsVisibleChanged += (_, _) =>
            {
                if (!IsVisible) return;
                // This runs only when the control turns visible. Unchecking raises Unchecked
                // rather than Checked, so ToggleButton_Checked is not re-entered and
                // SelectedReason keeps whatever it last held.
                foreach (var tb in ButtonPanel.Children.OfType<System.Windows.Controls.Primitives.ToggleButton>()) tb.IsChecked = false;
                // Clearing the text also fires InputTextBox_TextChanged, which brings the
                // placeholder back; DirectInputText is not touched here.
                InputTextBox.Text = string.Empty;
                DirectInputGrid.Visibility = Visibility.Collapsed;
            };
        }

        // ToggleButton 체크 이벤트 핸들러 (XAML에서 등록)
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Senders that are not toggle buttons are ignored.
            if (sender is System.Windows.Controls.Primitives.ToggleButton toggledButton)
            {
                // 선택된 거절 사유 설정
                if (toggledButton.Content is TextBlock selectedContent)
                {
                    SelectedReason = selectedContent.Text;
                }
                else if (toggledButton.Content is string contentString)
                {
                    // If the content is neither a TextBlock nor a string, SelectedReason keeps its
                    // previous value, and the visibility check and unchecking below use that
                    // value.
                    SelectedReason = contentString;
                }

                // 직접입력 여부 확인
                bool isDirectInput = SelectedReason == "직접입력";

                // 직접입력 컨트롤 Visibility 설정
                DirectInputGrid.Visibility = isDirectInput ? Visibility.Visible : Visibility.Collapsed;

                // Radio처럼 동작하게 만들기 (하나만 선택 가능)
                foreach (var child in ButtonPanel.Children)
                {
                    // Unchecking every other toggle gives radio-button behaviour; setting
                    // IsChecked to false fires Unchecked, not Checked, so this loop never calls
                    // back into this handler.
                    if (child is System.Windows.Controls.Primitives.ToggleButton tb && tb != toggledButton)
                    {
                        tb.IsChecked = false;
                    }
                }
            }
        }

        private void InputTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // 포커스 시 placeholder 숨김
            PlaceholderText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Commits the text box: it trims the text to 30 text elements, copies it into
        /// DirectInputText, then updates the placeholder.
        /// </summary>
        private void InputTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            string currentText = InputTextBox.Text;

            // Counting text elements means a character built from a surrogate pair or combining
            // marks counts as one; for example, a 35-element entry is cut to its first 30.
            if (GetCharCount(currentText) > 30)
            {
                currentText = TruncateByCharCount(currentText, 30);
                // Writing back keeps what the user sees equal to what is committed; this also
                // raises TextChanged.
                InputTextBox.Text = currentText;
            }

            // 바인딩 소스 갱신
            DirectInputText = currentText;

            // 비어있을 때만 placeholder 보여줌
            PlaceholderText.Visibility = string.IsNullOrWhiteSpace(currentText)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
        /// <summary>
        /// Keeps the placeholder in sync while typing; whitespace-only text still counts as empty.
        /// </summary>
        private void InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            PlaceholderText.Visibility = string.IsNullOrWhiteSpace(InputTextBox.Text)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private int GetCharCount(string text)
        {
            // This is the length in text elements rather than UTF-16 code units, so it can be
            // smaller than text.Length.
            return new System.Globalization.StringInfo(text).LengthInTextElements;
        }

        private string TruncateByCharCount(string text, int limit)
        {
            var stringInfo = new System.Globalization.StringInfo(text);
            // Returns the same instance when the text is already within the limit.
            if (stringInfo.LengthInTextElements <= limit)
                return text;

            return stringInfo.SubstringByTextElements(0, limit);
        }
    }
}
