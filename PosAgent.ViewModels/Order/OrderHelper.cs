/*
 * Decides from an order's source string, and optionally its payment method, whether this POS may
 * cancel the order, and otherwise which channel-specific message to show. All matching ignores
 * case: the APPFIT source must match exactly, while kiosk and POS sources are recognised by their
 * suffix.
 */
namespace PosAgent.ViewModels.Order
{
    /// <summary>
    /// 订单辅助类：处理订单相关的通用逻辑
    /// </summary>
    public static class OrderHelper
    {
        private const string ORDER_SOURCE_APPFIT = "FENTANIA_APPFIT";
        private const string ORDER_SOURCE_KIOSK_SUFFIX = "_KIOSK";
        private const string ORDER_SOURCE_POS_SUFFIX = "_POS";
        private const string PAYMENT_METHOD_IC_CARD = "FELICA_TRANSPORTATION";

        /// <summary>
        /// 判断是否为 IC 卡支付
        /// </summary>
        public static bool IsIcCardPayment(string paymentMethod)
        {
            // A null paymentMethod never equals the constant, so it is treated as not IC card.
            return string.Equals(paymentMethod, PAYMENT_METHOD_IC_CARD, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 判断当前POS终端能否取消该来源的订单 (基于已有的 OrderSource)
        /// </summary>
        /// <param name="orderSource">订单来源</param>
        /// <returns>如果可以取消返回 true，否则返回 false</returns>
        public static bool CanCancelFromPos(string orderSource)
        {
            // POS 端只能取消 APPFIT (无人POS) 的订单
            // KIOSK 和 POS (人工) 的订单必须回退到原渠道处理
            return string.Equals(orderSource, ORDER_SOURCE_APPFIT, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// APPFIT orders are always cancellable. Kiosk orders are cancellable only when paid by IC
        /// card. POS-suffixed, other or null sources are refused. For example, "SHOP_KIOSK" with
        /// "felica_transportation" returns true, but with any other method it returns false.
        /// </summary>
        public static bool CanCancelFromPos(string orderSource, string paymentMethod)
        {
            if (CanCancelFromPos(orderSource))
            {
                return true;
            }

            if (!IsKioskOrder(orderSource))
            {
                return false;
            }

            return IsIcCardPayment(paymentMethod);
        }

        /// <summary>
        /// 获取取消订单时的拦截提示信息
        /// </summary>
        /// <param name="orderSource">订单来源</param>
        /// <returns>拦截提示信息</returns>
        public static string GetCancelBlockedMessage(string orderSource)
        {
            // This check comes first so the EndsWith call below never runs on a null source.
            if (string.IsNullOrEmpty(orderSource))
            {
                return "Please cancel this order directly through the original order channel.";
            }

            if (IsKioskOrder(orderSource))
            {
                return "Please cancel kiosk orders directly on the kiosk.";
            }

            // It runs after the kiosk check. A source ending in "_POS" gets the POS message, and
            // anything else falls through to the generic text.
            if (orderSource.EndsWith(ORDER_SOURCE_POS_SUFFIX, StringComparison.OrdinalIgnoreCase))
            {
                return "Please cancel POS orders directly on the POS.";
            }

            return "Please cancel this order directly through the original order channel.";
        }

        private static bool IsKioskOrder(string orderSource)
        {
            // A null source yields false instead of throwing, so callers need no null check.
            return orderSource?.EndsWith(ORDER_SOURCE_KIOSK_SUFFIX, StringComparison.OrdinalIgnoreCase) ?? false;
        }
    }
}
