using System.ComponentModel;

namespace PosAgent.Models.Enums
{
    /// <summary>
    /// 주문 취소 사유
    /// </summary>
    public enum OrderCancelReason
    {
        /// <summary>
        /// 고객요청
        /// </summary>
        [Description("고객요청")]
        CUSTOMER_REQUEST,
        
        /// <summary>
        /// 매장사정
        /// </summary>
        [Description("매장사정")]
        SHOP_REQUEST,
        
        /// <summary>
        /// 주문누락
        /// </summary>
        [Description("주문누락")]
        INGREDIENT_SHORTAGE,
        
        /// <summary>
        /// 직접입력
        /// </summary>
        [Description("직접입력")]
        OTHER,
        
        /// <summary>
        /// 품절
        /// </summary>
        [Description("품절")]
        SOLD_OUT,
        
        /// <summary>
        /// 매장마감
        /// </summary>
        [Description("매장마감")]
        SHOP_CLOSED,
        
        /// <summary>
        /// 시스템오류
        /// </summary>
        [Description("시스템오류")]
        SYSTEM_ERROR
    }
}
