/*
 * Request body carrying a single new shop operating status string.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Shop;

#region 매장 운영 상태 수정 요청
public class PutOperatingStatusRequest
{
	// 매장 운영 상태
	[JsonProperty("shopOperatingStatus")]
	public string ShopOperatingStatus { get; set; } = string.Empty;
}
#endregion
