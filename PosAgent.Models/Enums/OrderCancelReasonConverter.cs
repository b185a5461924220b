/*
 * Maps a cancel-reason text to OrderCancelReason, first through fixed English labels, then through
 * each member's Description, and falls back to OTHER.
 */
using System.ComponentModel;
using System.Reflection;

namespace PosAgent.Models.Enums
{
    public static class OrderCancelReasonConverter
    {
        public static OrderCancelReason FromString(string reasonString)
        {
            // For example, "품절" matches none of the English labels but matches SOLD_OUT's
            // Description. "Out of Stock" resolves to SHOP_REQUEST through the table, and null,
            // empty or unknown text yields OTHER.
            return reasonString switch
            {
                // 앱과 동일한 텍스트 우선 매핑
                "Customer Request" => OrderCancelReason.CUSTOMER_REQUEST,
                "Store Issue" => OrderCancelReason.SHOP_REQUEST,
                "Out of Stock" => OrderCancelReason.SHOP_REQUEST,
                "Enter Manually" => OrderCancelReason.OTHER,
                // 화면의 사유 텍스트는 enum의 [Description] (예: "고객요청")
                _ => Enum.GetValues<OrderCancelReason>().FirstOrDefault(r => typeof(OrderCancelReason).GetField(r.ToString())!.GetCustomAttribute<DescriptionAttribute>()?.Description == reasonString, OrderCancelReason.OTHER)
            };
        }
    }
}
