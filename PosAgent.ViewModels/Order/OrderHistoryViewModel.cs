using System.Collections.ObjectModel;
using System.Windows.Input;
using PosAgent.Core;
using PosAgent.Core.App;
using PosAgent.Models.Order;
using PosAgent.Models.View;
using PosAgent.Services.Order.Facade;
using PosAgent.Services.Pos.Facade;

namespace PosAgent.ViewModels.Order
{
    /// <summary>
    /// Order history of one day (picked within the last 12 months by PopupDatePicker), filtered by
    /// status, with the selected order's detail and its reprint. OrderHistoryPage loads the day each time it is shown.
    /// </summary>
    public class OrderHistoryViewModel : BaseViewModel
    {
        private readonly IOrderFacade _orderFacade;
        private readonly IPrintFacade _printFacade;
        private List<OrderSummary> _allOrders = new();

        public event Action<ViewToastMessageInfo>? SetToastMessage;

        public ObservableCollection<OrderSummary> Orders { get; } = new();

        private DateTime _searchDate = DateTime.Today;
        /// <summary>The day whose orders are listed; changed by submitting the date picker.</summary>
        public DateTime SearchDate
        {
            get => _searchDate;
            private set { _searchDate = value; OnPropertyChanged(); OnPropertyChanged(nameof(SearchDateText)); }
        }

        public string SearchDateText => $"{SearchDate:yy.MM.dd}";

        private bool _isPopupDatePicker;
        public bool IsPopupDatePicker { get => _isPopupDatePicker; set { _isPopupDatePicker = value; OnPropertyChanged(); } }

        private DateTime? _selectedDate;
        /// <summary>Bound TwoWay to PopupDatePicker.SelectedDate; applied only on submit.</summary>
        public DateTime? SelectedDate { get => _selectedDate; set { _selectedDate = value; OnPropertyChanged(); } }

        private string _selectedStatus = "All";
        /// <summary>"All" or a server status code such as "DONE" or "CANCELLED".</summary>
        public string SelectedStatus
        {
            get => _selectedStatus;
            set { _selectedStatus = value; OnPropertyChanged(); ApplyStatusFilter(); }
        }

        private OrderSummary? _selectedOrder;
        public OrderSummary? SelectedOrder
        {
            get => _selectedOrder;
            set { _selectedOrder = value; OnPropertyChanged(); _ = LoadSelectedOrderDetailAsync(); }
        }

        private OrderDetailResponse? _selectedOrderDetail;
        public OrderDetailResponse? SelectedOrderDetail
        {
            get => _selectedOrderDetail;
            private set { _selectedOrderDetail = value; OnPropertyChanged(); }
        }

        private bool _isPopupPrintOptions;
        public bool IsPopupPrintOptions { get => _isPopupPrintOptions; set { _isPopupPrintOptions = value; OnPropertyChanged(); } }

        public PrintOptionsPopupViewModel PrintOptionsPopup { get; }

        public bool IsOrderListEmpty => Orders.Count == 0;

        public ICommand OpenPopupDatePickerCommand { get; }
        public ICommand SubmitPopupDatePickerCommand { get; }
        public ICommand ClosePopupDatePickerCommand { get; }
        public ICommand FilterByStatusCommand { get; }
        public ICommand OpenPopupPrintOptionsCommand { get; }

        public OrderHistoryViewModel(IOrderFacade orderFacade, IPrintFacade printFacade)
        {
            _orderFacade = orderFacade;
            _printFacade = printFacade;

            OpenPopupDatePickerCommand = new RelayCommand(() => IsPopupDatePicker = true);
            SubmitPopupDatePickerCommand = new RelayCommand(async () =>
            {
                IsPopupDatePicker = false;
                if (SelectedDate.HasValue) await LoadOrdersAsync(SelectedDate.Value.Date);
            });
            ClosePopupDatePickerCommand = new RelayCommand(() => IsPopupDatePicker = false);
            FilterByStatusCommand = new RelayCommand<string>(status => SelectedStatus = status);
            OpenPopupPrintOptionsCommand = new RelayCommand(() => IsPopupPrintOptions = SelectedOrderDetail != null);

            // 領収書 = full receipt, レシート = summary receipt, both of the selected order's detail
            PrintOptionsPopup = new PrintOptionsPopupViewModel(
                new RelayCommand(() => _printFacade.PrintReceipt(AppState.Instance.ShopInfo.Name, SelectedOrderDetail!)),
                new RelayCommand(() => _printFacade.PrintSummaryReceipt(AppState.Instance.ShopInfo.Name, SelectedOrderDetail!)),
                new RelayCommand(() => IsPopupPrintOptions = false));
        }

        /// <summary>
        /// Loads every order of one day; a failure empties the list and shows the server message.
        /// </summary>
        public async Task LoadOrdersAsync(DateTime date)
        {
            SearchDate = date;
            var response = await _orderFacade.GetOrdersAsync(AppState.Instance.ShopInfo.ShopCode, date, date);
            // A slower answer for a day chosen before must not replace the list of the day chosen since.
            if (date != SearchDate) return;
            _allOrders = response.IsSuccess && response.Data != null ? response.Data : new List<OrderSummary>();
            if (!response.IsSuccess) ShowToastMessage("WarningIcon", response.Message);
            SelectedOrder = null;
            ApplyStatusFilter();
        }

        private void ApplyStatusFilter()
        {
            Orders.Clear();
            foreach (var order in _allOrders.Where(o => SelectedStatus == "All" || o.Status == SelectedStatus))
                Orders.Add(order);
            OnPropertyChanged(nameof(IsOrderListEmpty));
        }

        private async Task LoadSelectedOrderDetailAsync()
        {
            SelectedOrderDetail = null;
            if (SelectedOrder == null) return;
            var response = await _orderFacade.GetOrderDetailAsync(SelectedOrder.OrderNo);
            if (response.IsSuccess) SelectedOrderDetail = response.Data;
            else ShowToastMessage("WarningIcon", response.Message);
        }

        private void ShowToastMessage(string messageType, string message)
        {
            SetToastMessage?.Invoke(new ViewToastMessageInfo { MessageType = messageType, Message = message });
        }
    }
}
