/*
 * Manual stamp-entry popup: a numeric keypad appends digits to StampCountTextBox, and every text
 * change recomputes a preview of the stamp total after adding, the range warning and the state of
 * the confirm button. CurrentStamp, the number of stamps already held, must parse as an integer
 * for this to run; otherwise the preview is cleared. The cancel and confirm commands are held as
 * dependency properties for the markup to bind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


namespace PosAgent.UI.Controls
{
    public partial class PopupStampManual : UserControl
    {
        public PopupStampManual()
        {
            InitializeComponent();
            // Any change to the box, whether from the keypad, backspace or typing, refreshes the
            // messages and the confirm button.
            StampCountTextBox.TextChanged += (s, e) => UpdateStampMessages();
        }


        private void PopupStampManual_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on load so the preview reflects CurrentStamp before anything is typed.
            UpdateStampMessages();
        }

        private void NumberButton_Click(object sender, RoutedEventArgs e)
        {
            // Each keypad button carries its digit as a string Tag; buttons without one are
            // ignored.
            if (sender is Button btn && btn.Tag is string input)
            {
                StampCountTextBox.Text += input;
            }
        }

        private void BackspaceButton_Click(object sender, RoutedEventArgs e)
        {
            // Removes the last UTF-16 character; does nothing when the box is empty.
            if (!string.IsNullOrEmpty(StampCountTextBox.Text))
            {
                StampCountTextBox.Text = StampCountTextBox.Text.Substring(0, StampCountTextBox.Text.Length - 1);
            }
        }

        public static readonly DependencyProperty CurrentStampProperty =
         DependencyProperty.Register("CurrentStamp", typeof(string), typeof(PopupStampManual), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Text form of the stamps already held. It has no change callback, so setting it does not
        /// refresh the preview by itself.
        /// </summary>
        public string CurrentStamp
        {
            get { return (string)GetValue(CurrentStampProperty); }
            set { SetValue(CurrentStampProperty, value); }
        }

        private void UpdateStampMessages()
        {
            if (int.TryParse(CurrentStamp, out int currentStamp))
            {
                int newStamp = currentStamp;

                // An empty or non-numeric box leaves addedStamp at 0, so the total shown is just
                // the current count; for example, 7 held and an empty box shows 7.
                if (int.TryParse(StampCountTextBox.Text, out int addedStamp))
                {
                    newStamp += addedStamp;
                }

                RemainingStampMessageTextBlock.Visibility = Visibility.Visible;
                RemainingStampMessageTextBlock.Inlines.Clear();
                RemainingStampMessageTextBlock.Inlines.Add(new Run("적립 후 보유 스탬프 ")
                {
                    Foreground = (System.Windows.Media.Brush)FindResource("GR700Brush")
                });
                RemainingStampMessageTextBlock.Inlines.Add(new Run($"{newStamp}개")
                {
                    Foreground = (System.Windows.Media.Brush)FindResource("Blue500Brush"),
                    FontWeight = FontWeights.Bold
                });

                // Above 10, the range warning replaces the total preview; for example, 7 held and
                // 12 entered hides the line reading 19. Because the preview is made visible again
                // earlier in each call, dropping back to 10 or less restores it.
                if (addedStamp > 10)
                {
                    ValidationMessageTextBlock.Visibility = Visibility.Visible;
                    RemainingStampMessageTextBlock.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ValidationMessageTextBlock.Visibility = Visibility.Collapsed;
                }

                // ✅ 확인 버튼 활성화 조건
                bool isValid = int.TryParse(StampCountTextBox.Text, out int count)
                               && count >= 1 && count <= 10;

                // Confirm is enabled only for 1 to 10 inclusive; 0, an empty box or a number above
                // 10 disable it and switch to the lighter brush.
                ConfirmButton.IsEnabled = isValid;
                ConfirmButton.Background = (System.Windows.Media.Brush)FindResource(isValid ? "GR800Brush" : "GR300Brush");
            }
            else
            {
                // The preview text and the warning are cleared, but the confirm button keeps its
                // last state.
                RemainingStampMessageTextBlock.Inlines.Clear();
                ValidationMessageTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        // 스탬프 취소 커맨드
        public static readonly DependencyProperty CancelPopupStampManualCommandProperty =
            DependencyProperty.Register("CancelPopupStampManualCommand", typeof(System.Windows.Input.ICommand), typeof(PopupStampManual), new PropertyMetadata(null));
        public System.Windows.Input.ICommand CancelPopupStampManualCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(CancelPopupStampManualCommandProperty);
            set => SetValue(CancelPopupStampManualCommandProperty, value);
        }

        // 스탬프 확인 커맨드
        public static readonly DependencyProperty ConfirmPopupStampManualCommandProperty =
            DependencyProperty.Register("ConfirmPopupStampManualCommand", typeof(System.Windows.Input.ICommand), typeof(PopupStampManual), new PropertyMetadata(null));
        public System.Windows.Input.ICommand ConfirmPopupStampManualCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(ConfirmPopupStampManualCommandProperty);
            set => SetValue(ConfirmPopupStampManualCommandProperty, value);
        }
    }
}
