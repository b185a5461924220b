using System;
using System.Threading.Tasks;

namespace PosAgent.Services.Pickup
{
    /// <summary>
    /// PickupDevice エッジデバイスへのWebSocket接続を管理するインターフェース。
    /// Local Mode の WebSocketServer とは別物であり、Pickup PC 側が Edge 機器へ接続する方向。
    /// </summary>
    public interface IPickupWebSocketClient : IDisposable
    {
        /// <summary>
        /// 接続先WebSocketのURI。
        /// ws:// または wss:// スキーマ（例: ws://192.168.1.50:8080/pickup/ws）
        /// </summary>
        string WebSocketUrl { get; set; }

        /// <summary>
        /// WebSocket接続が開通しているかどうか
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// テキストメッセージ受信時に発火する
        /// </summary>
        event Action<string> MessageReceived;

        /// <summary>
        /// 接続成功時に発火する
        /// </summary>
        event Action Connected;

        /// <summary>
        /// 切断時に発火する（正常・異常問わない）
        /// </summary>
        event Action Disconnected;

        /// <summary>
        /// WebSocketに接続する
        /// </summary>
        Task ConnectAsync();

        /// <summary>
        /// WebSocket接続を切断する
        /// </summary>
        Task CloseAsync();
    }
}
