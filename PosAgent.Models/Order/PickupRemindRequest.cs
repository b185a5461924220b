/*
 * Request body with one optional message string under the key message.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Order
{
    public class PickupRemindRequest
    {
        [JsonProperty("message")]
        public string? Message { get; set; }
    }
}
