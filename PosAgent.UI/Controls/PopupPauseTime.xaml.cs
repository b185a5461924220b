using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PosAgent.UI.Controls
{
    /// <summary>
    /// PopupPauseTime.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PopupPauseTime : UserControl
    {
        /// <summary>
        /// 선택된 일시중지 시간을 나타내는 종속성 프로퍼티입니다.
        /// </summary>
        public static readonly DependencyProperty PauseTimeProperty =
            DependencyProperty.Register("PauseTime", typeof(string), typeof(PopupPauseTime), new PropertyMetadata(string.Empty));

        /// <summary>
        /// 일시중지 유형을 설정하는 종속성 프로퍼티입니다.
        /// </summary>
        public static readonly DependencyProperty PauseTypeProperty =
            DependencyProperty.Register("PauseType", typeof(string), typeof(PopupPauseTime), new PropertyMetadata(string.Empty));

        /// <summary>
        /// 선택된 일시중지 시간을 가져오거나 설정하는 프로퍼티입니다.
        /// </summary>
        public string PauseTime
        {
            get { return (string)GetValue(PauseTimeProperty); }
            set { SetValue(PauseTimeProperty, value); }
        }

        /// <summary>
        /// 일시중지 유형을 나타내는 문자열을 가져오거나 설정하는 프로퍼티입니다.
        /// </summary>
        public string PauseType
        {
            get { return (string)GetValue(PauseTypeProperty); }
            set { SetValue(PauseTypeProperty, value); }
        }

        /// <summary>
        /// 선택된 일시정지 시간을 전달하는 이벤트 핸들러입니다.
        /// </summary>
        public event Action<string> ConfirmedPauseTime;

        public ICommand ClosePopupPauseTimeCommand
        {
            get => (ICommand)GetValue(ClosePopupPauseTimeCommandProperty);
            set => SetValue(ClosePopupPauseTimeCommandProperty, value);
        }

        public static readonly DependencyProperty ClosePopupPauseTimeCommandProperty =
            DependencyProperty.Register("ClosePopupPauseTimeCommand", typeof(ICommand), typeof(PopupPauseTime), new PropertyMetadata(null));



        /// <summary>
        /// This command property is registered alongside the ConfirmedPauseTime event; the click
        /// handler here raises only the event.
        /// </summary>
        public ICommand ConfirmPauseTimeCommand
        {
            get => (ICommand)GetValue(ConfirmPauseTimeCommandProperty);
            set => SetValue(ConfirmPauseTimeCommandProperty, value);
        }

        public static readonly DependencyProperty ConfirmPauseTimeCommandProperty =
            DependencyProperty.Register("ConfirmPauseTimeCommand", typeof(ICommand), typeof(PopupPauseTime), new PropertyMetadata(null));


        /// <summary>
        /// PopupPauseTime의 새 인스턴스를 초기화합니다.
        /// </summary>
        public PopupPauseTime()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 일시중지 시간 버튼의 Checked 이벤트를 처리합니다. 선택된 버튼의 텍스트를 PauseTime에 저장하고, 나머지 버튼의 선택을 해제합니다.
        /// </summary>
        /// <param name="sender">이벤트를 발생시킨 개체.</param>
        /// <param name="e">이벤트 데이터.</param>
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // If Content is neither a TextBlock nor a string, PauseTime keeps the last selected
            // value, and Confirm then sends that value.
            if (sender is System.Windows.Controls.Primitives.ToggleButton toggledButton)
            {
                if (toggledButton.Content is TextBlock selectedContent)
                {
                    PauseTime = selectedContent.Text;
                }
                else if (toggledButton.Content is string contentString)
                {
                    PauseTime = contentString;
                }

                // Radio처럼 동작하게 만들기
                foreach (var child in ButtonPanel.Children)
                {
                    if (child is System.Windows.Controls.Primitives.ToggleButton tb && tb != toggledButton)
                    {
                        tb.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// 확인 버튼 클릭 시 선택된 일시정지 시간을 전달하는 이벤트를 발생시킵니다.
        /// </summary>
        /// <param name="sender">이벤트를 발생시킨 개체.</param>
        /// <param name="e">이벤트 데이터.</param>
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Sends PauseTime as it stands, which is string.Empty if no button was ever checked;
            // with no subscriber nothing happens.
            ConfirmedPauseTime?.Invoke(PauseTime);  // 선택한 일시정지 시간을 전달합니다.
        }
    }
}
