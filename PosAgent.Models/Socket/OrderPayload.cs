using Newtonsoft.Json;

namespace PosAgent.Models.Socket;

#region 주문 관련 소켓 통신 모델
/// <summary>
/// 주문 관련 소켓 통신 모델
/// </summary>
public class OrderPayload 
{
	/// <summary>
	/// 매장
	/// </summary>
	[JsonProperty("shopCode")]
	public string ShopCode { get; set; } = string.Empty;
	
	/// <summary>
	/// 주문번호
	/// </summary>
	[JsonProperty("orderNo")]
	public string OrderNo { get; set; } = string.Empty;
	
	/// <summary>
	/// 주문 금액
	/// </summary>
	[JsonProperty("totalAmount")]
	public decimal TotalAmount { get; set; }
}
#endregion
