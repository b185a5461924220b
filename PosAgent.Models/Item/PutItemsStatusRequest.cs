/*
 * Request body pairing a list of item ids with one status string.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Item
{
    public class PutItemsStatusRequest
    {
        [JsonProperty("itemIds")]
        public List<string> ItemIds { get; set; } = new();

        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;
    }
}
