/*
 * Code-and-message pair that SocketMessage carries in its Error property.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Socket
{
	#region 대기 화면용 POS 대기 화면용 AGENT 소켓 통신 모델
	public class SocketError
	{
		[JsonProperty("code")]
		public string Code { get; set; } = string.Empty;
		
		[JsonProperty("message")]
		public string Message { get; set; } = string.Empty;
	}
	#endregion
}
