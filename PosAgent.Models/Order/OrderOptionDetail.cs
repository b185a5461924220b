/*
 * Holds one option chosen on an order line, with its unit price, quantity and total.
 * OrderLineDetail reads its OptionName and OptionPrice to build the option summary text.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Order
{
    public class OrderOptionDetail
    {
        [JsonProperty("displayId")]
        public long DisplayId { get; set; }

        [JsonProperty("shopOptionId")]
        public string ShopOptionId { get; set; } = string.Empty;

        [JsonProperty("optionName")]
        public string OptionName { get; set; } = string.Empty;

        [JsonProperty("optionPrice")]
        public decimal OptionPrice { get; set; }

        [JsonProperty("qty")]
        public int Qty { get; set; }

        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get; set; }
    }
}
