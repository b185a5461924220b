/*
 * Holds one entry of an order's status history: log type, the status moved from and to, who made
 * the change, an optional note and the time it was created, parsed into a DateTime.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Order
{
    public class OrderLogDetail
    {
        [JsonProperty("orderLogType")]
        public string OrderLogType { get; set; } = string.Empty;

        [JsonProperty("fromStatus")]
        public string FromStatus { get; set; } = string.Empty;

        [JsonProperty("toStatus")]
        public string ToStatus { get; set; } = string.Empty;

        [JsonProperty("updatedBy")]
        public string UpdatedBy { get; set; } = string.Empty;

        [JsonProperty("note")]
        public string? Note { get; set; }

        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }
    }
}
