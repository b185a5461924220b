/*
 * Describes one discount on an order as read from JSON. It may be tied to a coupon and to a single
 * item.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Order
{
    public class OrderDiscountDetail
    {
        [JsonProperty("couponId")]
        public string? CouponId { get; set; }

        [JsonProperty("discountType")]
        public string DiscountType { get; set; } = string.Empty;

        [JsonProperty("discountScope")]
        public string DiscountScope { get; set; } = string.Empty;

        [JsonProperty("discountMethod")]
        public string DiscountMethod { get; set; } = string.Empty;

        [JsonProperty("discountAmount")]
        public decimal DiscountAmount { get; set; }

        [JsonProperty("priority")]
        public int Priority { get; set; }

        [JsonProperty("itemId")]
        public string? ItemId { get; set; }

        [JsonProperty("itemName")]
        public string? ItemName { get; set; }

        /// <summary>
        /// Formats the amount as negative yen with group separators and no decimals in the current
        /// culture. For example, 1500.4 becomes "-¥1,500".
        /// </summary>
        public string ViewDiscountAmount => $"-¥{DiscountAmount:N0}";
    }
}
