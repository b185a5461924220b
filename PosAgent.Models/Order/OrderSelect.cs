/*
 * Wraps the result of an order query: a success flag, record counts, error code, message and stack
 * fields, and the list of order rows in Data.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Order
{
    public class OrderSelect
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("targetRow")]
        public int TargetRow { get; set; }

        [JsonProperty("recordsTotal")]
        public int RecordsTotal { get; set; }

        [JsonProperty("recordsFiltered")]
        public int RecordsFiltered { get; set; }

        [JsonProperty("rowCnt")]
        public int RowCnt { get; set; }

        [JsonProperty("rst")]
        public int Rst { get; set; }

        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; } = string.Empty;

        [JsonProperty("errorMsg")]
        public string ErrorMsg { get; set; } = string.Empty;

        [JsonProperty("error")]
        public string Error { get; set; } = string.Empty;

        [JsonProperty("targetId")]
        public string TargetId { get; set; } = string.Empty;

        [JsonProperty("failStack")]
        public string FailStack { get; set; } = string.Empty;

        [JsonProperty("txDate")]
        public string TxDate { get; set; } = string.Empty;

        [JsonProperty("data")]
        public List<OrderSelectInfoData> Data { get; set; } = new();

        /// <summary>
        /// Reads only the Success flag. ErrorCode, ErrorMsg and Error are not consulted, so a
        /// response with Success true still counts as succeeded even when error text is present.
        /// </summary>
        public bool IsSucceed()
        {
            return Success;
        }
    }
}
