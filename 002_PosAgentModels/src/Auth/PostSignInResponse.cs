using System;
using Newtonsoft.Json;

namespace PosAgent.Models.Auth
{
    public class PostSignInResponse
    {
        [JsonProperty("token")]
        public string Token { get; set; } = string.Empty;

        [JsonProperty("expiresAt")]
        public DateTime ExpiresAt { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; } = string.Empty;
        
        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;
        
        [JsonProperty("errors")]
        public object Errors { get; set; } = new();
        
        [JsonProperty("data")]
        public object Data { get; set; } = new();

        /// <summary>
        /// Success is judged from the token and expiry alone; Code is not checked.
        /// </summary>
        public bool IsSucceed()
        {
            // ExpiresAt is compared to local DateTime.Now, so a UTC expiry read as local time
            // shifts the cutoff by the machine's offset.
            return !string.IsNullOrEmpty(Token) && ExpiresAt > DateTime.Now;
        }
    }
}
