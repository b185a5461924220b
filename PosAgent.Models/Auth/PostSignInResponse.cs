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
            // Compared in UTC: a UTC expiry stays as it is, and one without an offset counts as
            // local time.
            return !string.IsNullOrEmpty(Token) && ExpiresAt.ToUniversalTime() > DateTime.UtcNow;
        }
    }
}
