using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Extensions.DependencyInjection;
using PosAgent.Core.Utils;
using PosAgent.Models.Setting;
using PosAgent.Services.Setting;
using PosAgent.UI.Services;
using PosAgent.ViewModels.Order;

namespace PosAgent.UI.Views.Order
{
	/// <summary>
	/// OrderPage.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class OrderPage : Page
	{
		#region 필드
		
		/// <summary>
		/// 주문 관리 페이지의 ViewModel
		/// </summary>
		private readonly OrderViewModel _viewModel;
		
		/// <summary>
		/// 자동 새로고침 타이머
		/// </summary>
		private System.Windows.Threading.DispatcherTimer _refreshTimer = new();

		/// <summary>
		/// 사운드 반복 재생을 위한 미디어 플레이어
		/// </summary>
		private readonly System.Windows.Media.MediaPlayer _mediaPlayer = new();
		
		/// <summary>
		/// 현재 재생 중인 사운드 파일명
		/// </summary>
		private string _currentSoundFile = "";
		
		/// <summary>
		/// 현재 설정된 볼륨
		/// </summary>
		private double _currentVolume = 1.0;
		
		/// <summary>
		/// 남은 반복 횟수
		/// </summary>
		private int _remainingRepeatCount = 0;
		
		/// <summary>
		/// 알림음 중지 여부
		/// </summary>
		private bool _isNotificationStopped = false;

		/// <summary>
		/// 주문 상세 스크롤 버튼 한 번에 스크롤하는 픽셀
		/// </summary>
		private const double OrderDetailScrollStep = 150.0;
		
		#endregion
		
		#region 생성자
		
		public OrderPage()
		{
			InitializeComponent();

			// NavigationService에 OrderPage의 OrderBodyFrame 등록
			PosAgent.UI.Services.NavigationService.Instance.RegisterFrame("OrderBodyFrame", OrderBodyFrame);

			// OrderBodyFrame에서 CenterView만 표시되도록 네비게이션 차단
			OrderBodyFrame.Navigating += (s, e) =>
			{
				// Back/Forward 네비게이션 차단
				if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back
				    || e.NavigationMode == System.Windows.Navigation.NavigationMode.Forward)
				{
					// Only Back and Forward are cancelled. New navigations to the frame still go
					// through.
					e.Cancel = true;
				}
			};

			// OrderViewModel 생성 (DI Container 사용)
			_viewModel = App.ServiceProvider.GetRequiredService<OrderViewModel>();
			
			// NavigationService 초기화
			_viewModel.InitializeNavigation(PosAgent.UI.Services.NavigationService.Instance);
		
			// 초기 화면 설정
			_viewModel.InitializeView();
		
			// DataContext 설정
			this.DataContext = _viewModel;
			
			// 자동 새로고침 시작 (OrderPage가 로드될 때)
			this.Loaded += (_, _) =>
			{
				StartAutoRefresh();
				AttachOrderDetailScrollViewerWatcher();
			};
			
			// 팝업 이벤트 구독
			PauseOrderPopup.ConfirmedPauseTime += OnConfirmPauseOrderTime;
			PauseDeliveryPopup.ConfirmedPauseTime += OnConfirmPauseDeliveryTime;

			// 토스트 메시지 이벤트 구독
			_viewModel.SetToastMessage += (info) =>
			{
				// The toast is shown from the view model's event. This line assumes the event is
				// raised on the UI thread, since it does not marshal through Dispatcher.
				ToastMessageControl.Show(info);
			};

			// 헤더 더보기 버튼 아이콘을 메뉴 아이콘으로 설정
			HeaderControl.MoreButtonIcon = (ImageSource)System.Windows.Application.Current.FindResource("MenuIcon");

			// 주문 내역 화면 이동 시 헤더 아이콘을 '뒤로가기'로 변경
			_viewModel.OnNavigatedToOrderHistory += () =>
			{
				HeaderControl.MoreButtonIcon = (ImageSource)System.Windows.Application.Current.FindResource("BackIcon");
				HeaderControl.MoreCommand = _viewModel.GoBackCommand;
			};

			// 좌측 메뉴에서 OrderBack 호출 시 햄버거 아이콘 + ToggleLeftMenu 명령 복귀
			_viewModel.OnNavigatedToOrderBack += () =>
			{
				HeaderControl.MoreButtonIcon = (ImageSource)System.Windows.Application.Current.FindResource("MenuIcon");
				HeaderControl.MoreCommand = _viewModel.ToggleLeftMenuCommand;
			};
			
			// 주문 새로고침 이벤트 처리
			_viewModel.OnOrderRefreshed += () =>
			{
				// Invoke runs the handler on the UI thread, which DispatcherTimer and the header
				// control require when the event is raised from another thread.
				Dispatcher.Invoke(() =>
				{
					// 타이머를 재시작하고 주문 확인 명령을 다시 호출
					_refreshTimer.Stop();
					// Stopping and restarting the timer around the manual check makes the next
					// automatic check come a full 60 seconds after this one, instead of possibly
					// right after it.
					_viewModel.CheckOrderCommand.Execute(null);
					_refreshTimer.Start();
					
					//신규 주문인경우 헤더 벨 아이콘 표시
					HeaderControl.HasNewOrder();
					// 최소화 중이면 플로팅 윈도우에 신규 주문 표시
					if (Window.GetWindow(this)?.WindowState == WindowState.Minimized)
						Views.Common.FloatingWindow.Instance.ShowNewOrderBadge();
				});
			};

			// 알림음 재생 요청 이벤트 처리
			_viewModel.PlayNotificationSoundRequested += (setting) => 
			{
				Dispatcher.Invoke(() =>
				{
					// The setting holds a bare name; ".wav" is appended, and the file is looked up
					// under Assets/Audio in the application's base directory.
					string fileName = setting.FileName + ".wav";
					PlaySoundWithRepeat(fileName, setting.Volume, setting.RepeatCount);
				});
			};

			// 알림음 중지 요청 이벤트 처리
			_viewModel.StopNotificationSoundRequested += () =>
			{
				Dispatcher.Invoke(StopNotificationSound);
			};
			
			// 앱 종료 요청 이벤트 처리
			_viewModel.OnCloseApp += () =>
			{
				Dispatcher.Invoke(() =>
				{
					// 타이머 정지
					_refreshTimer?.Stop();
					
					// 미디어 플레이어 정지
					_mediaPlayer?.Close();
					
					// 플로팅 윈도우와 현재 페이지의 부모 윈도우 닫기
					DisposeWindow(Views.Common.FloatingWindow.Instance);
					// Both windows are closed before Shutdown is called. A null window is skipped
					// by DisposeWindow.
					DisposeWindow(System.Windows.Window.GetWindow(this));
					
					// Application 종료
					System.Windows.Application.Current.Shutdown();
				});
			};

			// OrderBodyFrame 표시/숨기기 이벤트 처리
			_viewModel.ShowOrderBodyFrame += () =>
			{
				Dispatcher.Invoke(() =>
				{
					ShowOrderBody();
				});
			};

			_viewModel.HideOrderBodyFrame += () =>
			{
				Dispatcher.Invoke(() =>
				{
					HideOrderBody();
				});
			};
		}
		
		/// <summary>
		/// 윈도우 해제
		/// </summary>
		private void DisposeWindow(Window? window)
		{
			window?.Close();
		}
		
		#endregion
		
		#region 자동 새로고침
		
		/// <summary>
		/// 자동 새로고침 시작 (1분마다 주문 정보 조회)
		/// </summary>
		private void StartAutoRefresh()
		{
			// Loaded can fire more than once. The old timer is stopped before it is replaced so
			// two timers never poll at once.
			_refreshTimer?.Stop();

			_refreshTimer = new System.Windows.Threading.DispatcherTimer
			{
				Interval = TimeSpan.FromSeconds(60) // 1분
			};
			
			_refreshTimer.Tick += (_, _) =>
			{
				// The timer tick skips the check when the command reports it cannot execute. The
				// refresh event above calls Execute without this check.
				if (_viewModel.CheckOrderCommand.CanExecute(null))
				{
					_viewModel.CheckOrderCommand.Execute(null);
				}
			};
			
			_refreshTimer.Start();
		}
		
		#endregion
		
		#region OrderBody Frame 표시 제어
		
		/// <summary>
		/// OrderBodyFrame을 표시합니다.
		/// </summary>
		private void ShowOrderBody()
		{
			if (OrderBodyFrame != null)
			{
				OrderBodyFrame.Visibility = System.Windows.Visibility.Visible;
			}
		}
		
		/// <summary>
		/// OrderBodyFrame을 숨깁니다.
		/// </summary>
		private void HideOrderBody()
		{
			if (OrderBodyFrame != null)
			{
				OrderBodyFrame.Visibility = System.Windows.Visibility.Collapsed;
			}
		}
		
		/// <summary>
		/// 좌측 메뉴 Dim 배경 클릭 시 메뉴 닫기
		/// </summary>
		private void OnDimClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (DataContext is OrderViewModel vm)
			{
				vm.CloseLeftMenuCommand.Execute(null);
			}
		}
		
		#endregion
		
		#region 라이더에게 요청할 시간 조절 버튼 이벤트
		
		/// <summary>
		/// 라이더에게 요청할 시간 감소 버튼 이벤트 (5분씩 감소)
		/// </summary>
		private void MinusButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			int currentMinutes = ParseMinutesFromText();
			// An unparseable value counts as 0, so minus gives Max(5, -5) = 5 and plus gives 5.
			// Starting from 30, plus stays at 30, so the buttons keep the value within 5 to 30.
			int newMinutes = System.Math.Max(PickupMinuteSetting.MinMinutes, currentMinutes - PickupMinuteSetting.StepMinutes); // 최소 5분
			PickupRequestMinute.Text = $"{newMinutes}분";
		}
		
		/// <summary>
		/// 라이더에게 요청할 시간 증가 버튼 이벤트 (5분씩 증가)
		/// </summary>
		private void PlusButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			int currentMinutes = ParseMinutesFromText();
			int newMinutes = System.Math.Min(PickupMinuteSetting.MaxMinutes, currentMinutes + PickupMinuteSetting.StepMinutes); // 최대 30분
			PickupRequestMinute.Text = $"{newMinutes}분";
		}
		
		/// <summary>
		/// 텍스트에서 분 단위 숫자 추출 (예: "15분" -> 15)
		/// </summary>
		private int ParseMinutesFromText()
		{
			// Only the "분" suffix is stripped. Any other text fails to parse and falls back to 0.
			string text = PickupRequestMinute.Text.Replace("분", "").Trim();
			if (int.TryParse(text, out int minutes))
			{
				return minutes;
			}
			return 0; // 파싱 실패시 0 리턴
		}
		
		#endregion
		
		#region 사운드 재생 메서드
		
		/// <summary>
		/// 사운드를 지정된 횟수만큼 반복 재생합니다.
		/// </summary>
		/// <param name="fileName">파일명</param>
		/// <param name="volume">볼륨</param>
		/// <param name="repeatCount">반복 횟수</param>
		private void PlaySoundWithRepeat(string fileName, double volume, int repeatCount)
		{
			try
			{
				// 기존 재생 중지
				_mediaPlayer.Stop();
				_mediaPlayer.Close();

				// MediaOpened 핸들러 제거
				_mediaPlayer.MediaOpened -= OnOrderMediaOpened;
				
				// 현재 설정 저장
				_currentSoundFile = fileName;
				_currentVolume = volume;
				// Holds the replays left after the first one. A repeat count of 3 gives 2 replays;
				// a count of 1, 0 or less plays the sound only once, because OnMediaEnded replays
				// only while this is above 0.
				_remainingRepeatCount = repeatCount - 1; // 첫 번째 재생은 이미 시작되므로 -1
				_isNotificationStopped = false; // 새로운 알림 시작 -> 중지 플래그 해제
				
				string soundPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/Audio", fileName);
				
				// 첫 번째 재생 시작
				_mediaPlayer.MediaOpened += OnOrderMediaOpened;
				// Removing before adding keeps exactly one MediaEnded subscription, however many
				// times a new alert starts.
				_mediaPlayer.MediaEnded -= OnMediaEnded;
				_mediaPlayer.MediaEnded += OnMediaEnded;
				// Open loads the file asynchronously. Volume and Play are applied in
				// OnOrderMediaOpened, once the media has opened.
				_mediaPlayer.Open(new Uri(soundPath));
			}
			catch (Exception ex)
			{
				Logger.WriteLog($"[PlaySoundWithRepeat Error] {ex.Message}", "PlaySoundWithRepeat");
			}
		}

		/// <summary>
		/// 주문 알림음 MediaOpened 핸들러 (볼륨 설정 후 재생)
		/// </summary>
		private void OnOrderMediaOpened(object? sender, EventArgs e)
		{
			// The handler removes itself, so later MediaOpened events from this player do not
			// restart playback. It is also removed before each new Open, so at most one copy is
			// attached.
			_mediaPlayer.MediaOpened -= OnOrderMediaOpened;
			_mediaPlayer.Volume = _currentVolume;
			_mediaPlayer.Play();
		}
		
		/// <summary>
		/// 미디어 재생 완료 이벤트 핸들러
		/// </summary>
		private async void OnMediaEnded(object? sender, EventArgs e)
		{
			// Each end of playback uses up one replay. Example: with 2 replays left, the sound
			// plays three times in all, 500 ms apart.
			if (_remainingRepeatCount > 0)
			{
				// 남은 반복 횟수가 있으면 다시 재생
				_remainingRepeatCount--;
				
				// 다음 재생 전 대기 (500ms)
				await System.Threading.Tasks.Task.Delay(500);
				
				// 대기 중에 중지되었다면 재생하지 않음
				if (_isNotificationStopped) return;
				
				// 볼륨 재설정 (확실하게)
				_mediaPlayer.Volume = _currentVolume;
				
				// 재생 위치를 처음으로
				_mediaPlayer.Position = TimeSpan.Zero;
				// The position must be reset to zero because after MediaEnded it sits at the end,
				// and Play alone would not restart the sound.
				_mediaPlayer.Play();
			}
		}

		/// <summary>
		/// 알림음 중지
		/// </summary>
		private void StopNotificationSound()
		{
			try
			{
				// This flag is checked after the 500 ms wait in OnMediaEnded. Clearing only the
				// count would not stop a replay that is already waiting. PlaySoundWithRepeat
				// clears the flag again.
				_isNotificationStopped = true;
				_remainingRepeatCount = 0;
				_mediaPlayer.Stop();
			}
			catch (Exception ex)
			{
				Logger.WriteLog($"[StopNotificationSound Error] {ex.Message}", "StopNotificationSound");
			}
		}

		#endregion

		#region 일시중지 팝업 이벤트 처리

		/// <summary>
		/// 주문 정보 일시중지 시간 선택 팝업 확인 이벤트
		/// </summary>
		/// <param name="pauseTime">선택된 시간</param>
		private void OnConfirmPauseOrderTime(string pauseTime)
		{
			// An empty or null selection from the popup is ignored, and the view model is not
			// called.
			if (DataContext is OrderViewModel vm && !string.IsNullOrEmpty(pauseTime))
			{
				vm.SetPauseOrderTime(pauseTime);
			}
		}

		/// <summary>
		/// 배달 정보 일시중지 시간 선택 팝업 확인 이벤트
		/// </summary>
		/// <param name="pauseTime">선택된 시간</param>
		private void OnConfirmPauseDeliveryTime(string pauseTime)
		{
			if (DataContext is OrderViewModel vm && !string.IsNullOrEmpty(pauseTime))
			{
				vm.SetPauseDeliveryTime(pauseTime);
			}
		}

		#endregion

		#region 주문 상세 수직 스크롤 (상/하 버튼)

		/// <summary>
		/// 아래 스크롤 버튼 클릭 - 내용을 아래로 이동
		/// </summary>
		private void OrderDetailScrollDownButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			var scrollViewer = GetScrollViewer(OrderDetailScrollViewer);
			if (scrollViewer != null)
			{
				var availableScroll = scrollViewer.ScrollableHeight - scrollViewer.VerticalOffset;
				// The step is capped at the distance left. Example: ScrollableHeight 400 and
				// offset 300 give Min(150, 100) = 100, ending exactly at the bottom.
				var scrollAmount = Math.Min(OrderDetailScrollStep, availableScroll);
				scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + scrollAmount);
				// Visibility is updated right away rather than waiting for ScrollChanged.
				UpdateOrderDetailScrollButtonsVisibility(scrollViewer);
			}
		}

		/// <summary>
		/// 위 스크롤 버튼 클릭 - 내용을 위로 이동
		/// </summary>
		private void OrderDetailScrollUpButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			var scrollViewer = GetScrollViewer(OrderDetailScrollViewer);
			if (scrollViewer != null)
			{
				// The step is capped at the current offset, so the offset never goes below 0.
				// Example: offset 90 scrolls up by 90.
				var scrollAmount = Math.Min(OrderDetailScrollStep, scrollViewer.VerticalOffset);
				scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - scrollAmount);
				UpdateOrderDetailScrollButtonsVisibility(scrollViewer);
			}
		}

		/// <summary>비주얼 트리에서 ScrollViewer 찾기</summary>
		private static System.Windows.Controls.ScrollViewer? GetScrollViewer(System.Windows.DependencyObject? o)
		{
			// The search is depth-first and returns the first ScrollViewer found.
			// OrderDetailScrollViewer is itself one, so it is returned immediately.
			if (o is System.Windows.Controls.ScrollViewer sv)
				return sv;
			for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(o); i++)
			{
				var result = GetScrollViewer(System.Windows.Media.VisualTreeHelper.GetChild(o, i));
				if (result != null)
					return result;
			}
			return null;
		}

		/// <summary>
		/// 주문 상세 ScrollViewer Loaded 시 ScrollChanged 구독
		/// </summary>
		private void AttachOrderDetailScrollViewerWatcher()
		{
			var scrollViewer = GetScrollViewer(OrderDetailScrollViewer);
			if (scrollViewer != null)
			{
				scrollViewer.ScrollChanged += OrderDetailScrollViewer_ScrollChanged;
				UpdateOrderDetailScrollButtonsVisibility(scrollViewer);
			}
		}

		/// <summary>
		/// 주문 상세 스크롤 시 상/하 버튼 표시 갱신
		/// </summary>
		private void OrderDetailScrollViewer_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
		{
			if (sender is System.Windows.Controls.ScrollViewer sv)
			{
				UpdateOrderDetailScrollButtonsVisibility(sv);
			}
		}

		/// <summary>
		/// 스크롤 가능 영역에 따라 상/하 버튼 표시/숨김
		/// </summary>
		private void UpdateOrderDetailScrollButtonsVisibility(System.Windows.Controls.ScrollViewer scrollViewer)
		{
			// 끝까지 내려가면 아래 버튼 숨김, 맨 위이면 위 버튼 숨김
			OrderDetailScrollDownButton.Visibility = scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight ? Visibility.Collapsed : Visibility.Visible;
			// When content fits without scrolling, both offset and ScrollableHeight are 0, so both
			// buttons are hidden.
			OrderDetailScrollUpButton.Visibility = scrollViewer.VerticalOffset <= 0 ? Visibility.Collapsed : Visibility.Visible;
		}

		#endregion
	}
}
