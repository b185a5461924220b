using System.Collections.ObjectModel;
using PosAgent.Core;
using PosAgent.Models.Order;
using PosAgent.Models.View;

namespace PosAgent.ViewModels.Order
{
    /// <summary>
    /// 주문 목록 (OrderListControl). 하나의 인스턴스를 모든 탭이 공유하고, OrderViewModel이 선택된 탭의 주문으로 채운다.
    /// </summary>
    public class OrderListViewModel : BaseViewModel
    {
        private static readonly OrderListViewModel _instance = new();
        public static OrderListViewModel Instance() => _instance;

        public ObservableCollection<ViewOrderInfo> Orders { get; } = new();

        private ViewOrderInfo? _selectedOrder;
        public ViewOrderInfo? SelectedOrder
        {
            get => _selectedOrder;
            set { _selectedOrder = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Refills the list and keeps the selection on the same order when it is still shown.
        /// </summary>
        public void SetOrders(IEnumerable<OrderSummary> orders)
        {
            var selectedNo = SelectedOrder?.OrderId;
            Orders.Clear();
            foreach (var order in orders) Orders.Add(ToView(order));
            _selectedOrder = Orders.FirstOrDefault(o => o.OrderId == selectedNo);
            OnPropertyChanged(nameof(SelectedOrder));
        }

        /// <summary>
        /// 카드 텍스트: OrderItemControl이 TimeDescription("주문 접수 필요", "… 픽업", "… 고객 요청 완료", "… 완료")과
        /// OrderStatus("N분 경과")로 색을 정한다.
        /// </summary>
        private static ViewOrderInfo ToView(OrderSummary order)
        {
            var since = order.OrderLogs?.LastOrDefault()?.CreatedAt ?? order.CreatedAt;
            var lastTime = since.ToString("HH:mm");
            return new ViewOrderInfo
            {
                OrderSource = order.OrderSource ?? string.Empty,
                OrderId = order.OrderNo,
                OrderNo = order.ViewOrderNo,
                SimpleId = order.ViewSimpleId,
                OrderWhere = order.ViewOrderWhere,
                OrderCount = order.ViewTotalOrderCount,
                TimeDescription = order.Status switch
                {
                    "NEW" => "주문 접수 필요",
                    "PREPARING" => $"{order.ViewReadyTime} 픽업",
                    "READY" => $"{order.ViewReadyTime} 고객 요청 완료",
                    "DONE" => $"{lastTime} 픽업 완료",
                    "CANCELLED" => $"{lastTime} 취소 완료",
                    _ => order.ViewOrderStatus
                },
                OrderStatus = order.IsCompletedStatus() ? string.Empty : $"{(int)(DateTime.Now - since).TotalMinutes}분 경과"
            };
        }
    }
}
