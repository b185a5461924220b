/*
 * Code-behind for the settings page, bound to a SettingViewModel taken from the app's service
 * provider. Volume and repeat count each appear as a five-dot bar. A click on a dot or its track
 * becomes a level, and the level goes into the view model. The view model's PropertyChanged event
 * then redraws the fill width and moves a highlight image over the matching dot. Volume changes
 * also preview the selected alert sound through one shared MediaPlayer. Three text steppers parse
 * their displayed value, clamp it, rewrite the text and store it through RegistryUtil, and logout
 * restarts the process.
 */
using PosAgent.Services.Setting;
using PosAgent.ViewModels.Setting;
using System.Windows.Media;
using PosAgent.Core.Utils;
using PosAgent.Models.View;
using System.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;

namespace PosAgent.UI.Views.Setting
{
    /// <summary>
    /// SettingPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingPage : Page
    {
        private readonly SettingViewModel _viewModel;
        // 5단계 조정 바 설정
        private const double LevelSegmentWidth = 96;
        /// <summary>
        /// LevelSegmentWidth is the pixel spacing between neighbouring dots: the fill bar is that
        /// width times (level - 1), and track click positions are divided by it. Levels are clamped
        /// to this 1..5 range.
        /// </summary>
        private const int MinLevel = 1;
        private const int MaxLevel = 5;
        // --- MediaPlayer 관련 멤버 변수 ---
        private readonly MediaPlayer _mediaPlayer = new MediaPlayer();
        // 핸들러에서 설정할 볼륨 값을 저장하기 위한 변수
        private double _settingVolume = 1.0;
        public SettingPage()
        {
            InitializeComponent();
            
            _viewModel = App.ServiceProvider.GetRequiredService<SettingViewModel>();
            DataContext = _viewModel;
            // ViewModel의 속성 변경 감지
            _viewModel.PropertyChanged += (sender, args) =>
            {
                // Dispatcher.Invoke runs the redraw on the page's UI thread whichever thread
                // raises PropertyChanged. A change to either volume property triggers it, and the
                // level is always read from SoundVolumeLevel.
                if (args.PropertyName == nameof(SettingViewModel.SoundVolume) || args.PropertyName == nameof(SettingViewModel.SoundVolumeLevel))
                {
                    Dispatcher.Invoke(() => UpdateSoundUI(_viewModel.SoundVolumeLevel));
                    
                }
                // Repeat count has no separate level property, so its value is used directly as
                // the tag of the dot to highlight.
                if(args.PropertyName == nameof(SettingViewModel.RepeatCount))
                {
                    Dispatcher.Invoke(() => UpdateRepeatUI(_viewModel.RepeatCount));
                }
            };
            _viewModel.SetToastMessage += info =>
            {
                ToastMessageControl.Show(info);
            };

            
        }

        /// <summary>
        /// Brings both bars up to the stored values on load and seeds the three stepper texts,
        /// which the plus and minus handlers later parse as their current value.
        /// </summary>
        public void SettingPage_Loaded(object sender, RoutedEventArgs e)
        {

            UpdateSoundUI(_viewModel.SoundVolumeLevel);
            UpdateRepeatUI(_viewModel.RepeatCount);
            // 저장된 카운터 값으로 시작
            AutoOrderPickupMinute.Text = _viewModel.AutoOrderPickupMinute;
            OrderSheetPrintCount.Text = _viewModel.OrderSheetPrintCount;
            DefaultDeliveryPickupMinute.Text = _viewModel.DefaultDeliveryPickupMinute;
        }

        
        /// <summary>
        /// Plays a file from the application's Assets/Audio folder. The volume is kept in
        /// _settingVolume because OnSettingMediaOpened applies it only after the open completes.
        /// Any exception is logged and not rethrown.
        /// </summary>
        private void PlaySound(string fileName, double volume)
        {
            try
            {
                _mediaPlayer.Stop();
                _mediaPlayer.Close();
                // Removing the handler before adding it again keeps a single subscription, even
                // when an earlier open never raised MediaOpened.
                _mediaPlayer.MediaOpened -= OnSettingMediaOpened;


                // 핸들러에서 사용할 볼륨 값을 저장합니다.
                _settingVolume = volume;


                string soundPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/Audio", fileName);
                _mediaPlayer.MediaOpened += OnSettingMediaOpened;
                _mediaPlayer.Open(new Uri(soundPath));
            }
            catch (Exception ex)
            {
                Logger.WriteLog($"[PlaySound Error] {ex.Message}", "PlaySound");
            }
        }


        // MediaOpened 핸들러
        private void OnSettingMediaOpened(object sender, EventArgs e)
        {
            // Detaching makes the handler run once per PlaySound call. Volume is set before Play
            // so the sound starts at the chosen level.
            _mediaPlayer.MediaOpened -= OnSettingMediaOpened;
            _mediaPlayer.Volume = _settingVolume;

            _mediaPlayer.Play();
        }

        /// <summary>
        /// Each preview button plays its own file at the volume the view model currently holds.
        /// </summary>
        private void OnSound1Clicked(object sender, EventArgs e)
        {
            PlaySound("alert-sound1.wav", _viewModel.SoundVolume);
        }

        private void OnSound2Clicked(object sender, EventArgs e)
        {
            PlaySound("alert-sound2.wav", _viewModel.SoundVolume);
        }

        private void OnSound3Clicked(object sender, EventArgs e)
        {
            PlaySound("alert-sound3.wav", _viewModel.SoundVolume);
        }

        private void UpdateSoundUI(int volumeLevel)
        {
            // Fill width grows by one segment per level above 1: level 3 gives 96 * 2 = 192 and
            // level 1 gives 0.
            SoundLevelBorder.Width = LevelSegmentWidth * (volumeLevel - 1);
            var image = FindVolumeDotByTag(volumeLevel);
            if (image == null)
                return;

            // A dot with no size has not been laid out yet, so positioning waits for a
            // LayoutUpdated pass in which its width is non-zero. The one-shot handler then removes
            // itself.
            if (image.ActualWidth == 0 || image.ActualHeight == 0)
            {
                EventHandler? onLayoutUpdated = null;
                onLayoutUpdated = (sender, e) =>
                {
                    if (image.ActualWidth == 0)
                        return; // 아직 Layout 안 끝난 상태

                    image.LayoutUpdated -= onLayoutUpdated;
                    SetHighlightPosition(image);
                };
                image.LayoutUpdated += onLayoutUpdated;
                return;
            }

            SetHighlightPosition(image);
        }

        /// <summary>
        /// Returns the first Image in VolumeDotPanel whose Tag, as text, equals the number, or
        /// null, in which case UpdateSoundUI leaves the highlight where it was.
        /// </summary>
        private Image FindVolumeDotByTag(int tag)
        {
            foreach (var child in VolumeDotPanel.Children)
            {
                if (child is Image img)
                {
                    if (img.Tag?.ToString() == tag.ToString())
                    {
                        return img;
                    }
                }
            }
            return null;
        }

        private void SetHighlightPosition(Image image)
        {
            var container = VolumeHighlightEllipseImage.Parent as Visual;
            // Gives the dot's top-left corner in the highlight's parent coordinates. Subtracting
            // half the size difference centres the highlight: a 40-wide highlight over a 20-wide
            // dot at x 100 lands at x 90.
            var point = image.TransformToVisual(container).Transform(new Point(0, 0));

            // 중앙 정렬
            Canvas.SetLeft(VolumeHighlightEllipseImage, point.X - (VolumeHighlightEllipseImage.Width - image.ActualWidth) / 2);
            Canvas.SetTop(VolumeHighlightEllipseImage, point.Y - (VolumeHighlightEllipseImage.Height - image.ActualHeight) / 2);

            VolumeHighlightEllipseImage.Visibility = Visibility.Visible;
        }

        private static int GetNearestLevel(double x)
        {
            // Maps a track x position to the nearest dot: x 150 gives 150 / 96 = 1.56, rounded to
            // 2, so level 3. Math.Round sends exact midpoints to the even number, so x 48 gives
            // level 1. Positions past either end clamp to 1 or 5.
            int level = (int)Math.Round(x / LevelSegmentWidth) + 1;
            return Math.Max(MinLevel, Math.Min(MaxLevel, level));
        }

        private void VolumeDot_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is Image image)
            {
                // Dot images carry their level in Tag, and a tag that is not an integer is
                // ignored.
                if (int.TryParse(image.Tag?.ToString(), out int level))
                {
                    SetVolumeLevel(level);
                }
            }
        }

        private void VolumeTrack_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is not IInputElement element)
                return;

            // Position is relative to the clicked track, so x is measured from the track's left
            // edge.
            Point point = e.GetPosition(element);

            int level = GetNearestLevel(point.X);
            SetVolumeLevel(level);
        }


        private void SetVolumeLevel(int volumeLevel)
        {
            // SoundVolume 속성 구독자가 UI를 업데이트합니다.
            double volume = volumeLevel / 5.0;
            // Levels 1..5 map to volumes 0.2..1.0, so level 3 gives 0.6. The same value goes
            // straight to PlaySound, so the preview does not depend on reading the view model
            // back.
            _viewModel.SoundVolume = volume;

            // 현재 선택된 사운드 파일 재생
            string fileName = GetSelectedSoundFileName();
            PlaySound(fileName, volume);
        }

        private void RepeatDot_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is Image image)
            {
                if (int.TryParse(image.Tag?.ToString(), out int level))
                {
                    // Repeat changes only update the view model and play no sound, unlike volume
                    // changes.
                    _viewModel.RepeatCount = level;
                }
            }
        }

        private void RepeatTrack_Click(object sender, MouseButtonEventArgs e)
        {

            if (sender is not IInputElement element)
                return;

            Point point = e.GetPosition(element);

            int level = GetNearestLevel(point.X);
            _viewModel.RepeatCount = level;
            
        }

        /// <summary>
        /// Same layout-deferred pattern as UpdateSoundUI, applied to the repeat bar and its own
        /// highlight image.
        /// </summary>
        private void UpdateRepeatUI(int level)
        {
            RepeatCountBorder.Width = LevelSegmentWidth * (level - 1);
            var image = FindRepeatDotByTag(level);
            if (image == null)
                return;

            if (image.ActualWidth == 0 || image.ActualHeight == 0)
            {
                EventHandler? onLayoutUpdated = null;
                onLayoutUpdated = (object sender, EventArgs e) =>
                {
                    if (image.ActualWidth == 0)
                        return; // 아직 Layout 안 끝난 상태

                    image.LayoutUpdated -= onLayoutUpdated;
                    SetRepeatHighlightPosition(image);
                };
                image.LayoutUpdated += onLayoutUpdated;
                return;
            }

            SetRepeatHighlightPosition(image);
        }

        private void SetRepeatHighlightPosition(Image image)
        {
            var container = RepeatHighlightEllipseImage.Parent as Visual;
            var point = image.TransformToVisual(container).Transform(new Point(0, 0));

            // 중앙 정렬
            Canvas.SetLeft(RepeatHighlightEllipseImage, point.X - (RepeatHighlightEllipseImage.Width - image.ActualWidth) / 2);
            Canvas.SetTop(RepeatHighlightEllipseImage, point.Y - (RepeatHighlightEllipseImage.Height - image.ActualHeight) / 2);

            RepeatHighlightEllipseImage.Visibility = Visibility.Visible;
        }

        private Image FindRepeatDotByTag(int tag)
        {
            foreach (var child in RepeatDotPanel.Children)
            {
                if (child is Image img)
                {
                    if (img.Tag?.ToString() == tag.ToString())
                    {
                        return img;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Sound 2 is tested before sound 3, and sound 1 is the result when neither flag is set.
        /// </summary>
        private string GetSelectedSoundFileName()
        {
            if (_viewModel.IsSelectedSound2)
            {
                return "alert-sound2.wav";
            }
            else if (_viewModel.IsSelectedSound3)
            {
                return "alert-sound3.wav";
            }
            else
            {
                return "alert-sound1.wav";
            }
        }
        private void AutoOrderPickupMinute_MinusButton_Click(object sender, RoutedEventArgs e)
        {
            int currentMinutes = ParseMinutesFromText(AutoOrderPickupMinute.Text);
            // Steps by PickupMinuteSetting.StepMinutes within its min and max. The formatted text,
            // '분' suffix included, is both what is shown and what is stored.
            int newMinutes = Math.Max(PickupMinuteSetting.MinMinutes, currentMinutes - PickupMinuteSetting.StepMinutes);
            AutoOrderPickupMinute.Text = $"{newMinutes}분";
            RegistryUtil.SetValue("auto_order_pickup_minute", AutoOrderPickupMinute.Text);
        }

        private void AutoOrderPickupMinute_PlusButton_Click(object sender, RoutedEventArgs e)
        {
            int currentMinutes = ParseMinutesFromText(AutoOrderPickupMinute.Text);
            int newMinutes = Math.Min(PickupMinuteSetting.MaxMinutes, currentMinutes + PickupMinuteSetting.StepMinutes);
            AutoOrderPickupMinute.Text = $"{newMinutes}분";
            RegistryUtil.SetValue("auto_order_pickup_minute", AutoOrderPickupMinute.Text);
        }

        private void OrderSheetPrintCount_MinusButton_Click(object sender, RoutedEventArgs e)
        {

            int currentCount = ParseCountFromText(OrderSheetPrintCount.Text);
            // Print count stays within 1..5 sheets. Unparsable text counts as 1, so minus then
            // stays at 1 and plus gives 2.
            int newCount = Math.Max(1, currentCount - 1);
            OrderSheetPrintCount.Text = $"{newCount}장";
            RegistryUtil.SetValue("order_sheet_print_count", OrderSheetPrintCount.Text);
        }

        private void OrderSheetPrintCount_PlusButton_Click(object sender, RoutedEventArgs e)
        {
            int currentCount = ParseCountFromText(OrderSheetPrintCount.Text);
            int newCount = Math.Min(5, currentCount + 1);
            OrderSheetPrintCount.Text = $"{newCount}장";
            RegistryUtil.SetValue("order_sheet_print_count", OrderSheetPrintCount.Text);
        }

        private int ParseCountFromText(string str)
        {
            var cleaned = str.Replace("장", "").Trim();
            if (int.TryParse(cleaned, out int result))
                return result;
            return 1;
        }

        private void DefaultDeliveryPickupMinute_MinusButton_Click(object sender, RoutedEventArgs e)
        {
            var curMinute = ParseMinutesFromText(DefaultDeliveryPickupMinute.Text);
            // Delivery pickup time moves in 5-minute steps within 5..30. Unparsable text reads as
            // 0, so either button then yields 5.
            var newMinute = Math.Max(5, curMinute - 5);
            DefaultDeliveryPickupMinute.Text = $"{newMinute}분";
            RegistryUtil.SetValue("default_delivery_pickup_minute", DefaultDeliveryPickupMinute.Text);
        }

        private void DefaultDeliveryPickupMinute_PlusButton_Click(object sender, RoutedEventArgs e)
        {
            var curMinute = ParseMinutesFromText(DefaultDeliveryPickupMinute.Text);
            var newMinute = Math.Min(30, curMinute + 5);
            DefaultDeliveryPickupMinute.Text = $"{newMinute}분";
            RegistryUtil.SetValue("default_delivery_pickup_minute", DefaultDeliveryPickupMinute.Text);
        }
        private int ParseMinutesFromText(string str)
        {
            string cleaned = str.Replace("분", "").Trim();
            if (int.TryParse(cleaned, out int result))
                return result;
            return 0; // 안전한 fallback
        }

        /// <summary>
        /// Writes auto_login_yn as N before launching the current executable again with the
        /// restart-logout argument, then shuts this instance down.
        /// </summary>
        private void LogoutButton_Click(object sender, MouseButtonEventArgs e)
        {
            // 자동 로그인 해제
            RegistryUtil.SetValue("auto_login_yn", "N");

            // 재시작 (기존 인스턴스 종료됨)
            System.Diagnostics.Process.Start(Environment.ProcessPath!, "restart-logout");
            Application.Current.Shutdown();
        }
    }
}
