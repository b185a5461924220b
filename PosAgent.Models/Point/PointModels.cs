/*
 * Point request, history and balance types mapped to JSON by Newtonsoft; a history response
 * carries PointHistory entries under "content", each with an id, a status code, a signed amount
 * and a creation time.
 */
using Newtonsoft.Json;
using PosAgent.Models.Common;

namespace PosAgent.Models.Point;

public class PostUsePointRequest
{
}

public class PostEarnPointRequest
{
}

public class PostCancelPointRequest
{
}

#region 포인트 이력 조회 모델
public class GetPointHistoryResponse
{
	/// <summary>
	/// Starts as an empty list, so a response that leaves out "content" yields zero entries.
	/// </summary>
	[JsonProperty("content")]
	public List<PointHistory> Content { get; set; } = new List<PointHistory>();

}

public class PointHistory
{
	[JsonProperty("pointId")]
	public string PointId { get; set; } = string.Empty;

	/// <summary>EARNED, EARN_CANCELED, USED or USE_CANCELED.</summary>
	[JsonProperty("status")]
	public string Status { get; set; } = string.Empty;

	/// <summary>Negative for points used.</summary>
	[JsonProperty("amount")]
	public int Amount { get; set; }

	[JsonProperty("createdAt")]
	public DateTime CreatedAt { get; set; }
}
#endregion

public class GetPointBalanceResponse
{
}
