/*
 * Represents one ordered item as read from JSON: unit price, quantity, totals and the options
 * chosen for it. Two read-only properties turn it into display text. One gives the line total in
 * yen. The other joins the option names into one dash-prefixed line, adding a price only when it
 * is nonzero.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Order
{
    public class OrderLineDetail
    {
        [JsonProperty("displayId")]
        public long DisplayId { get; set; }

        [JsonProperty("shopItemId")]
        public string ShopItemId { get; set; } = string.Empty;

        [JsonProperty("itemName")]
        public string ItemName { get; set; } = string.Empty;

        [JsonProperty("thumbnailImageUrl")]
        public string ThumbnailImageUrl { get; set; } = string.Empty;

        [JsonProperty("itemPrice")]
        public decimal ItemPrice { get; set; }

        [JsonProperty("qty")]
        public int Qty { get; set; }

        [JsonProperty("totalPrice")]
        public decimal TotalPrice { get; set; }

        [JsonProperty("orderOptions")]
        public List<OrderOptionDetail> OrderOptions { get; set; } = new();

        [JsonProperty("optionAmount")]
        public decimal OptionAmount { get; set; }

        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// Whole yen with group separators in the current culture, so 3200 shows as "¥3,200".
        /// </summary>
        public string ViewItemTotalPrice => $"¥{TotalPrice:N0}";

        public string ViewItemOptionInfo
        {
            get
            {
                // A null or empty option list yields an empty string rather than a lone "- "
                // prefix.
                if (OrderOptions == null || !OrderOptions.Any())
                {
                    return string.Empty;
                }

                // Free options show only their name. For example, options "Ice" at 0 and "Shot" at
                // 500 give "- Ice, Shot (+500)". The option's own Qty is not shown.
                var optionItems = OrderOptions.Select(opt =>
                    opt.OptionPrice == 0
                    ? $"{opt.OptionName}"
                    : $"{opt.OptionName} (+{opt.OptionPrice:N0})"
                );

                return "- " + string.Join(", ", optionItems);
            }
        }
    }
}
