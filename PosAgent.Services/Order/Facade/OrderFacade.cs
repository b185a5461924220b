/*
 * Maps order actions to service calls and returns each service response unchanged. Accept, pickup
 * request and complete all go through UpdateOrderStatusAsync and differ only by the Action string
 * they set. Cancel and reject share CancelOrderAsync in the same way. The remaining methods pass
 * their arguments straight through.
 */
using PosAgent.Models.Common;
using PosAgent.Models.Enums;
using PosAgent.Models.Order;
using PosAgent.Services.Order.API;

namespace PosAgent.Services.Order.Facade
{
    /// <summary>
    /// 주문 서비스 Façade
    /// </summary>
    public class OrderFacade : IOrderFacade
    {
        private readonly IOrderService _orderService;

        /// <summary>
        /// 생성자
        /// </summary>
        public OrderFacade(IOrderService orderService)
        {
            _orderService = orderService;
        }

        /// <summary>
        /// 매장 주문 이력 전체 조회
        /// </summary>
        public async Task<ApiResponse<List<OrderSummary>>> GetOrdersAsync(string shopCode, DateTime dateFrom, DateTime dateTo)
        {
            // Goes through every page via the service's paging loop, so a failure on any page
            // fails the whole call.
            return await _orderService.GetAllOrdersAsync(shopCode, dateFrom, dateTo);
        }

        /// <summary>
        /// 주문 상세 조회
        /// </summary>
        public async Task<ApiResponse<OrderDetailResponse>> GetOrderDetailAsync(string orderNo)
        {
            return await _orderService.GetOrderDetailAsync(orderNo);
        }

        /// <summary>
        /// 접수 처리
        /// </summary>
        public async Task<ApiResponse<object>> AcceptOrderAsync(string orderNo, int readyTime)
        {
            // ReadyTime is set only for ACCEPT; the other status actions leave it at its default.
            var request = new UpdateOrderStatusRequest { Action = "ACCEPT", ReadyTime = readyTime };
            return await _orderService.UpdateOrderStatusAsync(orderNo, request);
        }

        /// <summary>
        /// 픽업 알림 전송 (v1.1 픽업 리마인드)
        /// </summary>
        public async Task<ApiResponse<object>> RequestPickupNotificationAsync(string orderNo, string message)
        {
            // Unlike the status actions, this uses its own endpoint, with the message in the body.
            return await _orderService.RequestPickupNotificationAsync(orderNo, message);
        }

        /// <summary>
        /// 픽업 요청
        /// </summary>
        public async Task<ApiResponse<object>> RequestPickupAsync(string orderNo)
        {
            // No ReadyTime is sent; the Action string alone picks the change.
            var request = new UpdateOrderStatusRequest { Action = "PICKUP_REQUEST" };
            return await _orderService.UpdateOrderStatusAsync(orderNo, request);
        }

        /// <summary>
        /// 완료 처리
        /// </summary>
        public async Task<ApiResponse<object>> CompleteOrderAsync(string orderNo)
        {
            // Marks one order done; CompleteOrderAllAsync below handles a date range.
            var request = new UpdateOrderStatusRequest { Action = "DONE" };
            return await _orderService.UpdateOrderStatusAsync(orderNo, request);
        }

        /// <summary>
        /// 취소 처리
        /// </summary>
        public async Task<ApiResponse<object>> CancelOrderAsync(string orderNo, OrderCancelReason reason, string message)
        {
            // The reason is sent as the enum member's name, because Enum.ToString returns the name
            // for a defined value.
            var request = new CancelOrderRequest
            {
                Action = "CANCEL",
                Reason = reason.ToString(),
                Message = message
            };
            return await _orderService.CancelOrderAsync(orderNo, request);
        }

        /// <summary>
        /// 거절 처리
        /// </summary>
        public async Task<ApiResponse<object>> RejectOrderAsync(string orderNo, OrderCancelReason reason, string message)
        {
            // Identical to CancelOrderAsync except for the "REJECT" action.
            var request = new CancelOrderRequest
            {
                Action = "REJECT",
                Reason = reason.ToString(),
                Message = message
            };
            return await _orderService.CancelOrderAsync(orderNo, request);
        }

        /// <summary>
        /// 일괄 완료 처리 (결제 완료 건만)
        /// </summary>
        public async Task<ApiResponse<object>> CompleteOrderAllAsync(string shopCode, DateTime dateFrom, DateTime dateTo)
        {
            // Covers a date range for one shop rather than single orders.
            return await _orderService.UpdateOrderBulkDoneAsync(shopCode, dateFrom, dateTo);
        }
    }

}
