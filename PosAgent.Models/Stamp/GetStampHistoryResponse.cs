/*
 * One page of stamp history: a slice of StampHistory rows plus paging info. Both are created up
 * front, so a missing field leaves an empty list or a default object.
 */
using Newtonsoft.Json;
using PosAgent.Models.Common;

namespace PosAgent.Models.Stamp;

#region 스탬프 이력 조회 모델
public class GetStampHistoryResponse
{
	[JsonProperty("content")]
	public List<StampHistory> Content { get; set; }	= new List<StampHistory>();	
	
	[JsonProperty("slice")]
	public SliceInfo Slice { get; set; } = new SliceInfo();
}

public class StampHistory
{
	[JsonProperty("referenceId")]
	public string ReferenceId { get; set; } = string.Empty;
	
	[JsonProperty("occurredAt")]
	public DateTime OccurredAt { get; set; }
	
	[JsonProperty("stampCount")]
	public int StampCount { get; set; }
	
	[JsonProperty("status")]
	public string Status { get; set; } = string.Empty;
	
	/// <summary>
	/// Nullable, so an omitted isCancelable stays null rather than becoming false.
	/// </summary>
	[JsonProperty("isCancelable")]
	public bool? IsCancelable { get; set; }
	
}
#endregion
