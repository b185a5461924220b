/*
 * Runs the order screen: it loads today's orders into one snapshot, counts them per tab, and
 * pushes the selected tab's orders, sorted by creation time, into the shared order list, whose
 * selection in turn loads the order detail. Each action (accept, reject, cancel, pickup request,
 * complete) works on the selected detail or on the snapshot, shows a toast when the call fails,
 * and reloads the whole list after a success. Accepting also prints and registers the order with
 * the locker, and cancelling and completing tell the locker too. Socket and locker events are
 * posted to the captured UI context before they reload. InitializeNavigation must come before body
 * navigation can switch pages, and InitializeView runs once to load and connect.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using PosAgent.Core;
using PosAgent.Core.App;
using PosAgent.Core.Interfaces;
using PosAgent.Models.Common;
using PosAgent.Models.Enums;
using PosAgent.Models.Order;
using PosAgent.Models.Setting;
using PosAgent.Models.View;
using PosAgent.Services.Machine.Facade;
using PosAgent.Services.Order.Facade;
using PosAgent.Services.Pickup;
using PosAgent.Services.Pickup.Facade;
using PosAgent.Services.Pos.Facade;
using PosAgent.Services.Setting;
using PosAgent.Services.Setting.Facade;
using PosAgent.Services.Shop.Facade;
using PosAgent.Services.Socket.Facade;
using PosAgent.ViewModels.Common;

namespace PosAgent.ViewModels.Order
{
    /// <summary>
    /// 주문 화면 (OrderPage): 실시간 주문 수신, 목록/탭/정렬, 접수·거절·취소·픽업 요청·완료, 픽업함 연동, 주문 일시중지, 좌측 메뉴.
    /// </summary>
    public class OrderViewModel : BaseViewModel
    {
        /// <summary>
        /// These titles are also the keys IsInTab matches against tab.Prefix; the third tab has no
        /// constant and falls to the default arm, which takes completed orders.
        /// </summary>
        private const string TAB_IN_PROGRESS = "진행 중";
        private const string TAB_PICKUP = "픽업 요청";
        /// <summary>
        /// When this reason is picked, RejectOrder sends DirectInputText as the message instead of
        /// the reason text.
        /// </summary>
        private const string DIRECT_INPUT = "직접입력";

        private INavigationService? _navigationService;
        private readonly IOrderFacade _orderFacade;
        private readonly ISocketFacade _socketFacade;
        private readonly IPrintFacade _printFacade;
        private readonly ISettingFacade _settingFacade;
        private readonly IShopFacade _shopFacade;
        private readonly IPickupFacade _pickupFacade;
        private readonly IMachineFacade _machineFacade;
        private readonly IFirmwareAutoUpdater _firmwareAutoUpdater;
        /// <summary>
        /// A singleton shared by every tab: ApplyFilter refills it, and its SelectedOrder
        /// notifications drive ViewOrder through the constructor's subscription.
        /// </summary>
        private readonly OrderListViewModel _orderList = OrderListViewModel.Instance();
        // Socket and locker events arrive on worker threads; the page expects its events and list changes on the UI thread.
        private readonly SynchronizationContext? _uiContext = SynchronizationContext.Current;

        /// <summary>
        /// Unfiltered snapshot of today's orders from the last successful LoadOrders. It is
        /// replaced as a whole and never edited in place, and tab counts, bulk actions and locker
        /// matching all read it.
        /// </summary>
        private List<OrderSummary> _orders = new();
        /// <summary>
        /// True while LoadOrders runs; only CheckOrderCommand's CanExecute reads it.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// One-shot timer that sets the shop back to OPEN after a pause. A new pause disposes and
        /// replaces it, and closing the app disposes it.
        /// </summary>
        private Timer? _resumeTimer;
        /// <summary>
        /// The order number ViewOrder was last asked for. It detects a changed selection, so
        /// PickupRequestMinute is reset only then, and it lets stale detail responses be dropped.
        /// </summary>
        private string? _viewingOrderNo;

        public event Action<ViewToastMessageInfo>? SetToastMessage;
        public event Action? OnNavigatedToOrderHistory;
        public event Action? OnNavigatedToOrderBack;
        public event Action? OnOrderRefreshed;
        /// <summary>
        /// Raised only by OnNewOrder, and only when a "pickup" sound setting is stored.
        /// </summary>
        public event Action<NotificationSoundSetting>? PlayNotificationSoundRequested;
        /// <summary>
        /// Raised after a successful accept or reject, so an order that has been handled stops the
        /// alert.
        /// </summary>
        public event Action? StopNotificationSoundRequested;
        public event Action? OnCloseApp;
        public event Action? ShowOrderBodyFrame;
        public event Action? HideOrderBodyFrame;

        public ObservableCollection<FilterViewModel> Tabs { get; }
        /// <summary>
        /// Starts at Tabs[0]; SelectTab keeps exactly one tab's IsSelected true.
        /// </summary>
        public FilterViewModel SelectedTab { get; private set; }
        /// <summary>
        /// The "OrderBack" entry is handled by GoBack; every other PageName goes to NavigateBody.
        /// </summary>
        public List<LeftMenuViewModel> LeftMenuItems { get; }
        public PrintOptionsPopupViewModel PrintOptions { get; }

        private string _pickupRequestMinute = string.Empty;
        /// <summary>접수 시 준비 시간 ("N분"): 주문을 고를 때마다 설정 auto_order_pickup_minute에서 시작하고, −/+가 바꾼다.</summary>
        public string PickupRequestMinute
        {
            get => _pickupRequestMinute;
            set { _pickupRequestMinute = value; OnPropertyChanged(); }
        }

        private OrderDetailResponse? _selectedOrderDetail;
        public OrderDetailResponse? SelectedOrderDetail
        {
            get => _selectedOrderDetail;
            set { _selectedOrderDetail = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// False sorts oldest first by CreatedAt. FilterOrderByCommand flips it and re-sorts the
        /// snapshot without a server call.
        /// </summary>
        private bool _isFilterOrderByDesc;
        public bool IsFilterOrderByDesc
        {
            get => _isFilterOrderByDesc;
            set { _isFilterOrderByDesc = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Starts from AppState at construction, then follows socket status events and
        /// SetPauseOrderTime.
        /// </summary>
        private string _operatingStatus = AppState.Instance.ShopInfo.OperatingStatus;
        public string OperatingStatus
        {
            get => _operatingStatus;
            set { _operatingStatus = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Serves both as the reason code, through OrderCancelReasonConverter, and as message text.
        /// Opening either popup clears it.
        /// </summary>
        private string _selectedReason = string.Empty;
        public string SelectedReason
        {
            get => _selectedReason;
            set { _selectedReason = value; OnPropertyChanged(); }
        }

        private string _directInputText = string.Empty;
        public string DirectInputText
        {
            get => _directInputText;
            set { _directInputText = value; OnPropertyChanged(); }
        }

        private string _completePickupAllMessage = string.Empty;
        public string CompletePickupAllMessage
        {
            get => _completePickupAllMessage;
            set { _completePickupAllMessage = value; OnPropertyChanged(); }
        }

        private bool _isLeftMenuOpen;
        public bool IsLeftMenuOpen
        {
            get => _isLeftMenuOpen;
            set { _isLeftMenuOpen = value; OnPropertyChanged(); }
        }

        private bool _isPopupOrderReject;
        public bool IsPopupOrderReject
        {
            get => _isPopupOrderReject;
            set { _isPopupOrderReject = value; OnPropertyChanged(); }
        }

        private bool _isPopupOrderCancel;
        public bool IsPopupOrderCancel
        {
            get => _isPopupOrderCancel;
            set { _isPopupOrderCancel = value; OnPropertyChanged(); }
        }

        private bool _isPopupCompletePickupAll;
        public bool IsPopupCompletePickupAll
        {
            get => _isPopupCompletePickupAll;
            set { _isPopupCompletePickupAll = value; OnPropertyChanged(); }
        }

        private bool _isPopupPauseOrder;
        public bool IsPopupPauseOrder
        {
            get => _isPopupPauseOrder;
            set { _isPopupPauseOrder = value; OnPropertyChanged(); }
        }

        private bool _isPopupPauseDelivery;
        public bool IsPopupPauseDelivery
        {
            get => _isPopupPauseDelivery;
            set { _isPopupPauseDelivery = value; OnPropertyChanged(); }
        }

        private bool _isPopupPrintOptions;
        public bool IsPopupPrintOptions
        {
            get => _isPopupPrintOptions;
            set { _isPopupPrintOptions = value; OnPropertyChanged(); }
        }

        public RelayCommand CheckOrderCommand { get; }
        public ICommand ViewOrderCommand { get; }
        public ICommand TabChangedCommand { get; }
        public ICommand FilterOrderByCommand { get; }
        public ICommand AcceptOrderCommand { get; }
        public ICommand OpenPopupOrderRejectCommand { get; }
        public ICommand ClosePopupOrderRejectCommand { get; }
        public ICommand RejectOrderCommand { get; }
        public ICommand OpenPopupOrderCancelCommand { get; }
        public ICommand ClosePopupOrderCancelCommand { get; }
        public ICommand CancelOrderCommand { get; }
        public ICommand RequestPickupCommand { get; }
        public ICommand RequestPickupAllCommand { get; }
        public ICommand PickupRemindCommand { get; }
        public ICommand CompleteOrderCommand { get; }
        public ICommand OpenCompletePickupAllCommand { get; }
        public ICommand CancelPopupCompletePickupAllCommand { get; }
        public ICommand ConfirmPopupCompletePickupAllCommand { get; }
        public ICommand OpenPopupPauseOrderCommand { get; }
        public ICommand OpenPopupPauseDeliveryCommand { get; }
        public ICommand ClosePopupPauseTimeCommand { get; }
        public ICommand OpenPrintOptionsCommand { get; }
        public ICommand LoadOrderHistoryCommand { get; }
        public ICommand GoBackCommand { get; }
        public ICommand ToggleLeftMenuCommand { get; }
        public ICommand CloseLeftMenuCommand { get; }
        public ICommand NavigateLeftMenuCommand { get; }
        public ICommand CloseAppCommand { get; }

        public OrderViewModel(IOrderFacade orderFacade, ISocketFacade socketFacade, IPrintFacade printFacade, ISettingFacade settingFacade,
            IShopFacade shopFacade, IPickupFacade pickupFacade, IMachineFacade machineFacade, IFirmwareAutoUpdater firmwareAutoUpdater)
        {
            _orderFacade = orderFacade;
            _socketFacade = socketFacade;
            _printFacade = printFacade;
            _settingFacade = settingFacade;
            _shopFacade = shopFacade;
            _pickupFacade = pickupFacade;
            _machineFacade = machineFacade;
            _firmwareAutoUpdater = firmwareAutoUpdater;

            // Every tab writes into the same shared list; IsInTab compares each tab's Prefix with
            // the constants used here.
            Tabs = new ObservableCollection<FilterViewModel>
            {
                new(TAB_IN_PROGRESS, string.Empty, _orderList),
                new(TAB_PICKUP, string.Empty, _orderList),
                new("완료", string.Empty, _orderList)
            };
            // The first tab is selected before any load, so the first ApplyFilter shows
            // in-progress orders.
            SelectedTab = Tabs[0];
            SelectedTab.IsSelected = true;

            LeftMenuItems = new List<LeftMenuViewModel>
            {
                new() { Title = "주문", IconResourceKey = "OrderMenuIcon", PageName = "OrderBack" },
                new() { Title = "주문 내역", IconResourceKey = "OrderHistoryMenuIcon", PageName = "Order.OrderHistoryPage" },
                new() { Title = "멤버십", IconResourceKey = "MembershipMenuIcon", PageName = "Membership.MembershipPage" },
                new() { Title = "상품 관리", IconResourceKey = "ProductMenuIcon", PageName = "Product.ProductPage" },
                new() { Title = "옵션 관리", IconResourceKey = "OptionMenuIcon", PageName = "Product.OptionPage" },
                new() { Title = "설정", IconResourceKey = "SettingMenuIcon", PageName = "Setting.SettingPage" }
            };
            if (!AppConfig.IsOptionManagementEnabled) LeftMenuItems.RemoveAll(m => m.PageName == "Product.OptionPage");

            // The print actions use SelectedOrderDetail!, and OpenPrintOptionsCommand opens this
            // popup only when a detail is loaded.
            PrintOptions = new PrintOptionsPopupViewModel(
                new RelayCommand(() => _printFacade.PrintReceipt(AppState.Instance.ShopInfo.Name, SelectedOrderDetail!)),
                new RelayCommand(() => _printFacade.PrintSummaryReceipt(AppState.Instance.ShopInfo.Name, SelectedOrderDetail!)),
                new RelayCommand(() => IsPopupPrintOptions = false));

            // CanExecute is false while a load runs, so this button cannot stack reloads.
            // LoadOrders raises RaiseCanExecuteChanged at start and end to refresh the button.
            CheckOrderCommand = new RelayCommand(async () => await LoadOrders(), () => !_isLoading);
            // 빈 주문번호는 현재 주문을 다시 조회한다 (창 복원 시)
            ViewOrderCommand = new RelayCommand<string>(async orderNo => await ViewOrder(string.IsNullOrEmpty(orderNo) ? SelectedOrderDetail?.OrderNo : orderNo));
            TabChangedCommand = new RelayCommand<FilterViewModel>(SelectTab);
            // Only the sort order changes; the snapshot is reused.
            FilterOrderByCommand = new RelayCommand(() => { IsFilterOrderByDesc = !IsFilterOrderByDesc; ApplyFilter(); });

            // The parameter is the "N분" text; AcceptOrder parses it through
            // PickupMinuteSetting.Parse.
            AcceptOrderCommand = new RelayCommand<string>(async minute => await AcceptOrder(minute));
            // Both reason fields are cleared first, and the popup opens only when a detail is
            // loaded.
            OpenPopupOrderRejectCommand = new RelayCommand(() => { SelectedReason = DirectInputText = string.Empty; IsPopupOrderReject = SelectedOrderDetail != null; });
            ClosePopupOrderRejectCommand = new RelayCommand(() => IsPopupOrderReject = false);
            RejectOrderCommand = new RelayCommand(async () => await RejectOrder());
            OpenPopupOrderCancelCommand = new RelayCommand(OpenPopupOrderCancel);
            ClosePopupOrderCancelCommand = new RelayCommand(() => IsPopupOrderCancel = false);
            CancelOrderCommand = new RelayCommand(async () => await CancelOrder());

            // Acts on the loaded detail, then reloads only if the server accepted the call.
            RequestPickupCommand = new RelayCommand(async () => await RunOnSelected(no => _orderFacade.RequestPickupAsync(no)));
            // v1.1 픽업 리마인드: 메시지는 서버 기본 문구 (null 허용)
            PickupRemindCommand = new RelayCommand(async () => await RunOnSelected(no => _orderFacade.RequestPickupNotificationAsync(no, null!)));
            RequestPickupAllCommand = new RelayCommand(async () => await RequestPickupAll());
            CompleteOrderCommand = new RelayCommand(async () => await CompleteOrder());
            OpenCompletePickupAllCommand = new RelayCommand(() =>
            {
                // The count comes from the current snapshot, while CompleteOrderAll lets the
                // server choose the real targets, so the number shown may differ from what
                // actually completes.
                CompletePickupAllMessage = $"Complete all {_orders.Count(o => o.IsPickUpStatus())} pickup-requested orders?";
                IsPopupCompletePickupAll = true;
            });
            CancelPopupCompletePickupAllCommand = new RelayCommand(() => IsPopupCompletePickupAll = false);
            ConfirmPopupCompletePickupAllCommand = new RelayCommand(async () => await CompleteOrderAll());

            OpenPopupPauseOrderCommand = new RelayCommand(() => IsPopupPauseOrder = true);
            OpenPopupPauseDeliveryCommand = new RelayCommand(() => IsPopupPauseDelivery = true);
            // A chained assignment that closes both pause popups.
            ClosePopupPauseTimeCommand = new RelayCommand(() => IsPopupPauseOrder = IsPopupPauseDelivery = false);
            OpenPrintOptionsCommand = new RelayCommand(() => IsPopupPrintOptions = SelectedOrderDetail != null);

            LoadOrderHistoryCommand = new RelayCommand(() =>
            {
                NavigateBody("Order.OrderHistoryPage");
                OnNavigatedToOrderHistory?.Invoke();
            });
            GoBackCommand = new RelayCommand(GoBack);
            ToggleLeftMenuCommand = new RelayCommand(() => IsLeftMenuOpen = !IsLeftMenuOpen);
            CloseLeftMenuCommand = new RelayCommand(() => IsLeftMenuOpen = false);
            NavigateLeftMenuCommand = new RelayCommand<LeftMenuViewModel>(item =>
            {
                IsLeftMenuOpen = false;
                if (item.PageName == "OrderBack") GoBack();
                else NavigateBody(item.PageName);
            });
            // Cancels any pending auto-resume, disconnects socket, locker and machine one after
            // another, and raises OnCloseApp only after all three have returned.
            CloseAppCommand = new RelayCommand(async () =>
            {
                _resumeTimer?.Dispose();
                await _socketFacade.DisconnectAsync();
                await _pickupFacade.DisconnectAsync();
                await _machineFacade.DisconnectAsync();
                OnCloseApp?.Invoke();
            });

            // SetOrders raises this notification after every refill, not only on clicks, so each
            // reload fetches the still-selected order's detail again. If the order has left the
            // tab, the selection becomes null and the detail is cleared.
            _orderList.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(OrderListViewModel.SelectedOrder)) _ = ViewOrder(_orderList.SelectedOrder?.OrderId);
            };

            // Created and payment-completed events both trigger a full reload and the alert sound;
            // the payload itself is not read.
            _socketFacade.OnOrderCreated += payload => OnUi(() => _ = OnNewOrder());
            _socketFacade.OnPaymentCompleted += payload => OnUi(() => _ = OnNewOrder());
            // Reloads first, then names the cancelled order in a toast.
            _socketFacade.OnOrderCancelled += payload => OnUi(() => _ = OnOrderCancelled(payload.OrderNo));
            _socketFacade.OnShopOperatingStatusChanged += payload => OnUi(() => OperatingStatus = payload.NewStatus);

            // 픽업함 이벤트는 4자리 ViewSimpleId로 주문을 찾는다: 준비 → 픽업 요청, 수령 → 완료
            _pickupFacade.OnPickupReady += e => OnUi(() => _ = OnLockerEvent(e.OrderNo, no => _orderFacade.RequestPickupAsync(no)));
            // OnLockerEvent skips orders that are already completed in the snapshot, so an echo of
            // a completion made in the POS does nothing.
            _pickupFacade.OnPickupCompleted += e => OnUi(() => _ = OnLockerEvent(e.OrderNo, no => _orderFacade.CompleteOrderAsync(no)));
            // 펌웨어 자동 업데이트는 픽업함 연결 후 버전을 알게 된 때 (health 응답)
            _pickupFacade.OnEdgeStatus += e =>
            {
                // Runs on whichever thread raised the event, without OnUi. Every health report
                // that carries a non-empty version starts another attempt.
                if (!string.IsNullOrEmpty(e.Version)) _ = _firmwareAutoUpdater.TryAutoUpdateAsync();
            };
        }

        /// <summary>
        /// Read from AppState on each use rather than cached.
        /// </summary>
        private static string ShopCode => AppState.Instance.ShopInfo.ShopCode;

        public void InitializeNavigation(INavigationService navigationService)
        {
            // Until this is set, NavigateBody changes no page but still raises ShowOrderBodyFrame.
            _navigationService = navigationService;
        }

        /// <summary>
        /// 로그인 후 한 번: 오늘 주문 조회, 알림 소켓·픽업함·Machine 연결 (설정이 꺼져 있으면 각 Facade가 no-op).
        /// </summary>
        public void InitializeView()
        {
            // Start is not awaited, so the page continues while orders load and connections open.
            _ = Start();
        }

        private async Task Start()
        {
            // Orders load before any connection opens, so the list is filled before live events
            // start reloading it. The connections are awaited in turn, so a slow socket delays the
            // locker and machine.
            await LoadOrders();
            var app = AppState.Instance;
            await _socketFacade.ConnectAsync(app.ProjectId, app.ProjectApiKey, app.ShopInfo.ShopCode);
            await _pickupFacade.ConnectAsync();
            await _machineFacade.ConnectAsync();
        }

        /// <summary>
        /// 주문 접수 일시중지 (예: "30분"): 매장 운영 상태를 PAUSE로 바꾸고, 그 시간이 지나면 OPEN으로 되돌린다.
        /// </summary>
        public async void SetPauseOrderTime(string pauseTime)
        {
            IsPopupPauseOrder = false;
            // On failure the popup is already closed, OperatingStatus stays unchanged and no timer
            // is scheduled.
            var response = await _shopFacade.UpdateOperatingStatusAsync(ShopCode, "PAUSE");
            if (!response.IsSuccess)
            {
                ShowToastMessage("WarningIcon", response.Message);
                return;
            }

            OperatingStatus = "PAUSE";
            // Keeps only the digits of the text, so "30분" gives 30. Text without digits gives 0,
            // which leaves the shop on PAUSE with no automatic resume.
            int minutes = int.TryParse(new string(pauseTime.Where(char.IsDigit).ToArray()), out var m) ? m : 0;
            // Drops any earlier pending resume, so only the latest pause schedules OPEN.
            _resumeTimer?.Dispose();
            // The timer fires once on a thread-pool thread and only calls the shop API; it does
            // not set OperatingStatus itself.
            if (minutes > 0)
                _resumeTimer = new Timer(_ => _ = _shopFacade.UpdateOperatingStatusAsync(ShopCode, "OPEN"), null, TimeSpan.FromMinutes(minutes), Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// 배달 일시중지: 배달 API가 없어 팝업만 닫는다.
        /// </summary>
        public void SetPauseDeliveryTime(string pauseTime)
        {
            // The pause time is not used.
            IsPopupPauseDelivery = false;
        }

        /// <summary>
        /// With no captured context, the action runs at once on the caller's thread. Otherwise Post
        /// queues it, and the event handler returns before the action runs.
        /// </summary>
        private void OnUi(Action action)
        {
            if (_uiContext == null) action();
            else _uiContext.Post(_ => action(), null);
        }

        /// <summary>
        /// The list reloads before the sound plays, so the new order is visible when the alert
        /// starts.
        /// </summary>
        private async Task OnNewOrder()
        {
            await LoadOrders();
            OnOrderRefreshed?.Invoke();
            var sound = await _settingFacade.LoadNotificationSoundAsync("pickup");
            if (sound != null) PlayNotificationSoundRequested?.Invoke(sound);
        }

        private async Task OnOrderCancelled(string orderNo)
        {
            await LoadOrders();
            ShowToastMessage("CheckmarkRedIcon", $"Order {orderNo} was cancelled.");
        }

        /// <summary>
        /// Both date bounds are today. A failed load keeps the previous snapshot and shows the
        /// server message, and finally resets the flag even if the call throws.
        /// </summary>
        private async Task LoadOrders()
        {
            _isLoading = true;
            CheckOrderCommand.RaiseCanExecuteChanged();
            try
            {
                var response = await _orderFacade.GetOrdersAsync(ShopCode, DateTime.Today, DateTime.Today);
                if (response.IsSuccess && response.Data != null)
                {
                    _orders = response.Data;
                    ApplyFilter();
                }
                else ShowToastMessage("WarningIcon", response.Message);
            }
            finally
            {
                _isLoading = false;
                CheckOrderCommand.RaiseCanExecuteChanged();
            }
        }

        private void SelectTab(FilterViewModel tab)
        {
            // The old tab is unmarked before the new one is marked, so only one tab is selected at
            // a time.
            SelectedTab.IsSelected = false;
            SelectedTab = tab;
            tab.IsSelected = true;
            OnPropertyChanged(nameof(SelectedTab));
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            // Counts are taken over the whole snapshot for every tab, so they do not depend on
            // which tab is selected.
            foreach (var tab in Tabs) tab.Count = _orders.Count(o => IsInTab(tab, o));
            var shown = _orders.Where(o => IsInTab(SelectedTab, o));
            // SetOrders keeps the same order selected if it is still in the refilled list.
            _orderList.SetOrders(IsFilterOrderByDesc ? shown.OrderByDescending(o => o.CreatedAt) : shown.OrderBy(o => o.CreatedAt));
        }

        private static bool IsInTab(FilterViewModel tab, OrderSummary order) => tab.Prefix switch
        {
            TAB_IN_PROGRESS => order.IsInProgressStatus(),
            TAB_PICKUP => order.IsPickUpStatus(),
            _ => order.IsCompletedStatus()
        };

        /// <summary>
        /// 주문 상세 조회; 주문번호가 없으면 (선택 해제) 상세를 비운다. 마지막으로 요청한 주문이 아닌 응답은 버린다.
        /// </summary>
        private async Task ViewOrder(string? orderNo)
        {
            // The default minute comes back only when the order number changes. For example, if
            // order A is adjusted to 20분 and a reload calls ViewOrder(A) again, it stays 20분;
            // selecting B resets it to the setting.
            if (orderNo != _viewingOrderNo) PickupRequestMinute = $"{PickupMinuteSetting.ResolveAutoOrderPickupMinutes(_settingFacade)}분";
            _viewingOrderNo = orderNo;
            if (string.IsNullOrEmpty(orderNo))
            {
                SelectedOrderDetail = null;
                return;
            }

            var response = await _orderFacade.GetOrderDetailAsync(orderNo);
            // Drops stale responses: if A is requested and B is requested before A's reply
            // arrives, _viewingOrderNo is B and A's detail is ignored.
            if (orderNo != _viewingOrderNo) return;
            if (response.IsSuccess) SelectedOrderDetail = response.Data;
            else ShowToastMessage("WarningIcon", response.Message);
        }

        /// <summary>
        /// The facade call has already started when the task is passed in. Run only awaits it,
        /// shows a toast with the message on failure, and returns whether it succeeded.
        /// </summary>
        private async Task<bool> Run(Task<ApiResponse<object>> call)
        {
            var response = await call;
            if (!response.IsSuccess) ShowToastMessage("WarningIcon", response.Message);
            return response.IsSuccess;
        }

        private async Task RunOnSelected(Func<string, Task<ApiResponse<object>>> action)
        {
            // Does nothing without a loaded detail, and reloads only after a success.
            if (SelectedOrderDetail is { } order && await Run(action(order.OrderNo))) await LoadOrders();
        }

        /// <summary>
        /// 접수 (준비 시간 "N분", 5~30분) 후 주방식권 출력, UPCloud 전송, 픽업함 등록.
        /// </summary>
        private async Task AcceptOrder(string minute)
        {
            // The short-circuit skips the API when no detail is loaded. A failed accept returns
            // before the alert is stopped.
            if (SelectedOrderDetail is not { } order || !await Run(_orderFacade.AcceptOrderAsync(order.OrderNo, PickupMinuteSetting.Parse(minute)))) return;
            StopNotificationSoundRequested?.Invoke();

            // Fetches the order again so printing and the locker get the data after acceptance,
            // and falls back to the earlier detail when no data comes back.
            var accepted = (await _orderFacade.GetOrderDetailAsync(order.OrderNo)).Data ?? order;
            // Printing, the UPCloud send and locker registration run in this order; their results
            // are not checked before the reload.
            _printFacade.PrintOrderSheetOnAccept(accepted);
            await _printFacade.SendOrderForUPCloudAsync(accepted);
            await _pickupFacade.RegisterOrderAsync(accepted);
            await LoadOrders();
        }

        private async Task RejectOrder()
        {
            // The message follows the reason unless the direct-input reason is picked.
            var message = SelectedReason == DIRECT_INPUT ? DirectInputText : SelectedReason;
            if (SelectedOrderDetail is not { } order
                || !await Run(_orderFacade.RejectOrderAsync(order.OrderNo, OrderCancelReasonConverter.FromString(SelectedReason), message))) return;
            // The popup closes only after a successful reject, so a failure keeps the popup and
            // its inputs.
            IsPopupOrderReject = false;
            StopNotificationSoundRequested?.Invoke();
            await LoadOrders();
        }

        /// <summary>
        /// 앱 주문(과 IC카드 결제 키오스크 주문)만 POS에서 취소할 수 있다; 그 외는 원 채널 안내.
        /// </summary>
        private void OpenPopupOrderCancel()
        {
            if (SelectedOrderDetail is not { } order) return;
            if (!OrderHelper.CanCancelFromPos(order.OrderSource, order.PaymentMethod))
            {
                ShowToastMessage("WarningIcon", OrderHelper.GetCancelBlockedMessage(order.OrderSource));
                return;
            }

            // The IC card notice is only a warning; the cancel popup still opens after it.
            if (OrderHelper.IsIcCardPayment(order.PaymentMethod)) ShowToastMessage("WarningIcon", IcCardCancelNotice.NOTICE_MESSAGE);
            SelectedReason = string.Empty;
            IsPopupOrderCancel = true;
        }

        private async Task CancelOrder()
        {
            if (SelectedOrderDetail is not { } order
                || !await Run(_orderFacade.CancelOrderAsync(order.OrderNo, OrderCancelReasonConverter.FromString(SelectedReason), SelectedReason))) return;
            IsPopupOrderCancel = false;
            // The locker is told by ViewSimpleId only after the server has cancelled the order.
            await _pickupFacade.CancelOrderAsync(order.ViewSimpleId);
            if (OrderHelper.IsIcCardPayment(order.PaymentMethod))
                ShowToastMessage("CheckmarkRedIcon", $"{IcCardCancelNotice.COMPLETED_TITLE}\n{IcCardCancelNotice.COMPLETED_MESSAGE}");
            await LoadOrders();
        }

        private async Task CompleteOrder()
        {
            if (SelectedOrderDetail is not { } order || !await Run(_orderFacade.CompleteOrderAsync(order.OrderNo))) return;
            // 목록을 먼저 갱신: 픽업함이 되돌려 보내는 pickup.completed가 이미 완료된 주문을 다시 완료하지 않도록
            await LoadOrders();
            await _pickupFacade.CompleteOrderAsync(order.ViewSimpleId);
        }

        private async Task RequestPickupAll()
        {
            // ToList freezes the targets before any request. Requests go one at a time, a failed
            // one shows a toast and the loop continues, and a single reload follows at the end.
            foreach (var order in _orders.Where(o => o.Status == "PREPARING").ToList())
                await Run(_orderFacade.RequestPickupAsync(order.OrderNo));
            await LoadOrders();
        }

        /// <summary>
        /// 오늘 대기 주문 일괄 완료 (서버가 대상 결정) 후, 이번에 완료된 주문을 픽업함에도 완료로 보낸다.
        /// </summary>
        private async Task CompleteOrderAll()
        {
            IsPopupCompletePickupAll = false;
            // The not-yet-completed order numbers are captured before the bulk call. Example: A is
            // PREPARING and B already DONE; after the reload both are DONE, but only A was in the
            // set, so only A goes to the locker.
            var open = _orders.Where(o => !o.IsCompletedStatus()).Select(o => o.OrderNo).ToHashSet();
            if (!await Run(_orderFacade.CompleteOrderAllAsync(ShopCode, DateTime.Today, DateTime.Today))) return;
            await LoadOrders();
            foreach (var order in _orders.Where(o => o.Status == "DONE" && open.Contains(o.OrderNo)))
                await _pickupFacade.CompleteOrderAsync(order.ViewSimpleId);
        }

        private async Task OnLockerEvent(string simpleId, Func<string, Task<ApiResponse<object>>> action)
        {
            var order = EdgePickupOrderMatcher.FindEventTarget(_orders, simpleId);
            // Nothing happens when no order matches the id or when the matched order is already
            // completed; the list reloads only after the server call succeeds.
            if (order != null && !order.IsCompletedStatus() && await Run(action(order.OrderNo))) await LoadOrders();
        }

        private void NavigateBody(string pageName)
        {
            // Pages open in the named frame "OrderBodyFrame" and the page is then asked to show
            // it.
            _navigationService?.Navigate("OrderBodyFrame", pageName);
            ShowOrderBodyFrame?.Invoke();
        }

        private void GoBack()
        {
            // Only hides the body frame and notifies the page; no navigation call is made.
            HideOrderBodyFrame?.Invoke();
            OnNavigatedToOrderBack?.Invoke();
        }

        private void ShowToastMessage(string messageType, string message)
        {
            SetToastMessage?.Invoke(new ViewToastMessageInfo { MessageType = messageType, Message = message });
        }
    }
}
