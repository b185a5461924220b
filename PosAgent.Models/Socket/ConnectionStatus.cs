namespace PosAgent.Models.Socket
{
    /// <summary>
    /// WebSocket 연결 상태
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>
        /// 연결 끊김
        /// </summary>
        Disconnected,
        
        /// <summary>
        /// 연결 중
        /// </summary>
        Connecting,
        
        /// <summary>
        /// 연결됨
        /// </summary>
        Connected,
        
        /// <summary>
        /// 재연결 중
        /// </summary>
        Reconnecting
    }
}
