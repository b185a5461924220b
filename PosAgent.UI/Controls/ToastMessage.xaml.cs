/*
 * Self-hiding toast: Show sets the message and an optional icon, makes the control visible and
 * restarts a three-second timer whose tick hides it again. The control starts collapsed and is
 * shown only through Show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PosAgent.Models.View;

namespace PosAgent.UI.Controls
{
    /// <summary>
    /// ToastMessage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ToastMessage : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// A single timer reused by every Show call; its tick stops it, so it fires once per
        /// display.
        /// </summary>
        private readonly DispatcherTimer _timer;

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(ToastMessage), new PropertyMetadata(string.Empty));

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(ToastMessage), new PropertyMetadata(null));

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public ToastMessage()
        {
            InitializeComponent();

            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            _timer.Tick += (s, e) =>
            {
                _timer.Stop();
                this.Visibility = Visibility.Collapsed;
            };

            this.Visibility = Visibility.Collapsed;
        }

        public void Show(ViewToastMessageInfo info)
        {
            Message = info.Message;

            // MessageType doubles as the resource key for the icon image.
            if (!string.IsNullOrEmpty(info.MessageType))
            {
                // MessageType으로 Icon 리소스 키에서 이미지 찾기
                var imageSource = TryFindResource(info.MessageType) as ImageSource;
                // If no ImageSource resource matches, the previous Icon is kept rather than
                // cleared.
                if (imageSource != null)
                {
                    Icon = imageSource;
                }
            }
            else
            {
                // Only a null or empty type clears the icon.
                Icon = null;
            }

            this.Visibility = Visibility.Visible;
            // Stopping before starting resets the countdown, so a toast shown 2 seconds into
            // another one stays for a full 3 seconds.
            _timer.Stop();
            _timer.Start();
        }
    }
}
