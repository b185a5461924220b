/*
 * Generic envelope for API replies, plus an error shape that lists failures per field; Newtonsoft
 * binds code and message by explicit key names.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Common
{
    public class ApiResponse<T>
    {
        [JsonProperty("code")]
        public string Code { get; set; } = string.Empty;

        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Data has no JsonProperty, so Newtonsoft matches it to the data key by name, ignoring
        /// case.
        /// </summary>
        public T? Data { get; set; }

        /// <summary>
        /// This is an exact, case-sensitive match, so "success" or an unset empty code counts as
        /// failure.
        /// </summary>
        public bool IsSuccess => Code == "SUCCESS";
    }

    public class ErrorResponse
    {
        [JsonProperty("code")]
        public string Code { get; set; } = string.Empty;

        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        [JsonProperty("errors")]
        public System.Collections.Generic.List<FieldError> Errors { get; set; } = new();
    }

    public class FieldError
    {
        [JsonProperty("field")]
        public string Field { get; set; } = string.Empty;

        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;

        [JsonProperty("reason")]
        public string Reason { get; set; } = string.Empty;
    }
}
