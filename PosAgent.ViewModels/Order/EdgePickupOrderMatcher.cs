/*
 * Picks which local order an EDGE notification, identified only by ViewSimpleId, refers to, and
 * tells whether an order has been overtaken by a newer unfinished order with the same id.
 */
using PosAgent.Models.Order;

namespace PosAgent.ViewModels.Order
{
    public static class EdgePickupOrderMatcher
    {
        /// <summary>
        /// 解析按 ViewSimpleId 投递的订单通知。
        /// 优先返回同编号下最新且未完成的订单；没有未完成订单时返回该编号下最新订单。
        /// </summary>
        /// <param name="orders">本地订单摘要。</param>
        /// <param name="simpleId">EDGE 推送的弱识别编号。</param>
        /// <returns>匹配的订单；没有匹配时返回 null。</returns>
        public static OrderSummary? FindEventTarget(IEnumerable<OrderSummary> orders, string simpleId)
        {
            // Sorting newest first lets both lookups below return the latest match. For example, a
            // completed order and an older active order with the same id resolve to the active
            // one.
            var sameSimpleIdOrders = orders
                .Where(o => o.ViewSimpleId == simpleId)
                .OrderByDescending(o => o.OrderDate)
                .ToList();

            return sameSimpleIdOrders.FirstOrDefault(o => !o.IsCompletedStatus())
                ?? sameSimpleIdOrders.FirstOrDefault();
        }

        /// <summary>
        /// 判断当前订单是否存在同编号、未完成且更新的新订单。
        /// </summary>
        public static bool HasNewerActiveWithSameSimpleId(IEnumerable<OrderSummary> orders, OrderSummary order)
        {
            // The OrderNo check keeps the order from matching itself. Only strictly later
            // OrderDate values count.
            return orders.Any(o => o.ViewSimpleId == order.ViewSimpleId
                && o.OrderNo != order.OrderNo
                && !o.IsCompletedStatus()
                && o.OrderDate > order.OrderDate);
        }
    }
}
