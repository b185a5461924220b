/*
 * Responses for the three stamp calls. Earning returns the reward id, stamps earned, coupons
 * issued and the running total. Checking returns earnable and current counts. Cancelling echoes
 * the reward id with the count removed and the count left.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Stamp;

#region 스탬프 적립 응답 모델
public class PostEarnStampResponse
{
    /// <summary>
    /// Matches the field that PostCancelStampRequest takes.
    /// </summary>
    [JsonProperty("rewardId")]
    public string RewardId { get; set; } = string.Empty;

    [JsonProperty("earnStampCount")]
    public int EarnStampCount { get; set; }

    [JsonProperty("issueCouponCount")]
    public int IssueCouponCount { get; set; }

    [JsonProperty("totalStampCount")]
    public int TotalStampCount { get; set; }

    [JsonProperty("createdAt")]
    public DateTime CreatedAt { get; set; }
}

public class PostCheckStampResponse
{
    [JsonProperty("earnableStampCount")]
    public int EarnableStampCount { get; set; }

    [JsonProperty("currentStampCount")]
    public int CurrentStampCount { get; set; }
}
#endregion
#region 스탬프 적립 취소 응답 모델
public class PostCancelStampResponse
{
    [JsonProperty("rewardId")]
    public string RewardId { get; set; } = string.Empty;
    
    [JsonProperty("canceledStampCount")]
    public int CanceledStampCount { get; set; }
    
    [JsonProperty("currentStampCount")]
    public int CurrentStampCount { get; set; }
}
#endregion
