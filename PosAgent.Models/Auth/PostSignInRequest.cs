/*
 * Sign-in request body whose two credentials Newtonsoft writes as the JSON keys id and password.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Auth
{
    public class PostSignInRequest
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("password")]
        public string Password { get; set; } = string.Empty;
    }
}
