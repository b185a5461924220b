/*
 * Socket payload describing one change to a shop's operating status: identifiers, the status
 * before and after, and when the change happened.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Socket;

#region 매장 상태 변경 소켓 통신 모델
/// <summary>
/// 매장 상태 변경 소켓 통신 모델
/// </summary>
public class ShopOperatingStatusPayload
{
    [JsonProperty("projectId")]
    public string ProjectId { get; set; } = string.Empty;
    
    [JsonProperty("shopId")]
    public string ShopId { get; set; } = string.Empty;
    
    [JsonProperty("shopCode")]
    public string ShopCode { get; set; } = string.Empty;
    
    [JsonProperty("shopName")]
    public string ShopName { get; set; } = string.Empty;
    
    [JsonProperty("previousStatus")]
    public string PreviousStatus { get; set; } = string.Empty;
    
    [JsonProperty("newStatus")]
    public string NewStatus { get; set; } = string.Empty;
    
    /// <summary>
    /// The time it happened arrives as a raw string and is not parsed into a DateTime here.
    /// </summary>
    [JsonProperty("occurredAt")]
    public string OccurredAt { get; set; } = string.Empty;
}
#endregion
