using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PosAgent.Models.Order;
using PosAgent.Models.Pickup;
using PosAgent.Models.Socket;

namespace PosAgent.Services.Pickup.Facade
{
    /// <summary>
    /// 受取機と外部APIの統合Facadeインターフェース
    /// </summary>
    public interface IPickupFacade
    {
        // -----------------------------------------------------------------------
        // イベント
        // -----------------------------------------------------------------------

        /// <summary>接続状態変化（Connected / Disconnected / Reconnecting）</summary>
        event Action<ConnectionStatus, string> OnConnectionStatusChanged;

        /// <summary>商品準備完了通知受信</summary>
        event Action<PickupReadyEvent> OnPickupReady;

        /// <summary>受取完了通知受信</summary>
        event Action<PickupCompletedEvent> OnPickupCompleted;

        /// <summary>キャンセル・中断通知受信</summary>
        event Action<PickupAbortedEvent> OnPickupAborted;

        /// <summary>Edge 側のステータス通知</summary>
        event Action<EdgeStatusEvent> OnEdgeStatus;

        /// <summary>Edge 側 active 状態の変化通知（true=稼働中 / false=停止中）</summary>
        event Action<bool> OnActiveStateChanged;

        // -----------------------------------------------------------------------
        // ライフサイクル
        // -----------------------------------------------------------------------

        /// <summary>受取機に接続を確立する</summary>
        Task ConnectAsync();

        /// <summary>受取機との接続を切断する</summary>
        Task DisconnectAsync();

        // -----------------------------------------------------------------------
        // メンテナンス向け操作
        // -----------------------------------------------------------------------

        /// <summary>
        /// 指定したホスト・ポートへの接続確認（メンテナンス画面の接続テスト用）。
        /// 成功／失敗のみを返す。
        /// </summary>
        Task<bool> TestConnectionAsync(string host, int port, bool useSecure);

        // -----------------------------------------------------------------------
        // 注文連携（Edge デバイス向け HTTP API）
        // -----------------------------------------------------------------------

        /// <summary>注文内容受付時にデバイスへ送信</summary>
        Task<bool> RegisterOrderAsync(OrderDetailResponse orderDetail);

        /// <summary>注文キャンセル時にデバイスへ送信</summary>
        Task<bool> CancelOrderAsync(string orderNo);

        /// <summary>受取完了時にデバイスへ送信</summary>
        Task<bool> CompleteOrderAsync(string orderNo);

        // -----------------------------------------------------------------------
        // ヘルスチェック
        // -----------------------------------------------------------------------

        /// <summary>デバイスへのヘルスチェックを実行する</summary>
        Task<bool> HealthCheckAsync();

        // -----------------------------------------------------------------------
        // プロパティ
        // -----------------------------------------------------------------------

        /// <summary>HTTPヘルスチェックで疎通できているか。</summary>
        bool IsConnected { get; }

        /// <summary>ユーザーが受取機連携を有効にしているか。</summary>
        bool IsEnabled { get; }

        /// <summary>Edge 側が稼働状態か</summary>
        bool IsActive { get; }

        /// <summary>Edge 側バージョン情報（未取得時は null）</summary>
        string LastKnownVersion { get; }

        // -----------------------------------------------------------------------
        // ファームウェア管理（メンテナンス画面向け）
        // -----------------------------------------------------------------------

        /// <summary>Edge デバイスのファームウェア情報を取得する</summary>
        Task<FirmwareInfoResponse> GetFirmwareInfoAsync(CancellationToken ct = default);

        /// <summary>Edge デバイスのファームウェア更新ステータスを取得する</summary>
        Task<FirmwareStatusResponse> GetFirmwareStatusAsync(CancellationToken ct = default);

        /// <summary>Edge デバイスの現在状態スナップショットを取得する</summary>
        Task<List<PickupActiveOrder>> GetActiveOrdersAsync(CancellationToken ct = default);

        /// <summary>Edge デバイスにファームウェアをアップロードする</summary>
        Task<FirmwareUploadResponse> UploadFirmwareAsync(
            Stream firmwareStream,
            string fileName,
            string sha256,
            string targetVersion,
            Action<long, long> onProgress,
            CancellationToken ct = default);
    }
}
