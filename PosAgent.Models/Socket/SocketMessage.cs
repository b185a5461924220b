/*
 * Generic socket envelope with an event id and type, a Unix timestamp, a typed payload, an
 * optional error, and a message type that defaults to event.
 */
using Newtonsoft.Json;


namespace PosAgent.Models.Socket
{
	#region 대기 화면용 POS 대기 화면용 AGENT 소켓 통신 모델
	
		public class SocketMessage<T>
		{
			[JsonProperty("eventId")]
			public string EventId { get; set; } = string.Empty;
		
			[JsonProperty("eventType")]
			public string EventType { get; set; } = string.Empty;
			
			[JsonProperty("timestamp")]
			public long TimestampUnix { get; set; }
		
			[JsonProperty("payload")]
			public T Payload { get; set; }
		
			[JsonProperty("@type")]
			public string MessageType { get; set; } = "event";
			
			[JsonProperty("error")]
			public SocketError Error { get; set; } = null;
		}
	#endregion
}
