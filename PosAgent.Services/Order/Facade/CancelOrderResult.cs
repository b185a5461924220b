using PosAgent.Models.Common;
using PosAgent.Models.Enums;
using PosAgent.Models.Order;

namespace PosAgent.Services.Order.Facade
{
    /// <summary>
    /// 주문 취소 결과
    /// </summary>
    public class CancelOrderResult
    {
        /// <summary>
        /// 성공 여부
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 메시지
        /// </summary>
        public string Message { get; set; } = string.Empty;
    }
}
