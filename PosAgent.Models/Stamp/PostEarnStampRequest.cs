/*
 * Request bodies for earning, checking and cancelling stamps. The earn request carries project,
 * user lookup, shop and order ids plus the purchased items. The check request reuses that same
 * shape by inheritance, and the cancel request needs only a reward id.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Stamp;

#region 스탬프 적립 요청 모델
public class  PostEarnStampRequest
{
	[JsonProperty("projectId")]
	public string	ProjectId	{get;set;} = string.Empty;
	
	[JsonProperty("userSearchNo")]
	public string UserSearchNo { get; set; } = string.Empty;
	
	[JsonProperty("shopCode")]
	public string ShopCode { get; set; } = string.Empty;
	
	[JsonProperty("orderId")]
	public string OrderId { get; set; } = string.Empty;
	
	/// <summary>
	/// Nullable, so it serializes as null when no explicit count is set.
	/// </summary>
	[JsonProperty("stampCount")]
	public int? StampCount { get; set; }
	
	/// <summary>
	/// Defaults to AGENT unless a caller overrides it.
	/// </summary>
	[JsonProperty("requestSource")]
	public string RequestSource { get; set; } = "AGENT";
	
	[JsonProperty("items")]
	public List<StampItem> Items { get; set; } = new List<StampItem>();
}

public class StampItem
{
	[JsonProperty("quantity")]
	public int Quantity { get; set; }
	
	[JsonProperty("posId")]
	public string PosId { get; set; } = string.Empty;
	
	[JsonProperty("name")]
	public string Name { get; set; } = string.Empty;
	
	[JsonProperty("couponUseCount")]
	public int CouponUseCount { get; set; }
}

// 스탬프 체크를 위한 요청 모델 (적립 요청과 동일한 구조)
public class PostCheckStampRequest : PostEarnStampRequest
{
    // PostEarnStampRequest와 동일한 구조를 사용
}
#endregion
#region 스태프 적립 취소
public class PostCancelStampRequest
{
    [JsonProperty("rewardId")]
    public string RewardId { get; set; } = string.Empty;
}
#endregion
