/*
 * Request body pairing a list of option ids with one status string.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Item
{
    public class PutOptionsStatusRequest
    {
        [JsonProperty("optionIds")]
        public List<string> OptionIds { get; set; } = new();

        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;
    }
}
