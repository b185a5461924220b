using System;
using System.Threading.Tasks;
using PosAgent.Models.Machine;
using PosAgent.Models.Socket;

namespace PosAgent.Services.Machine.Facade
{
    /// <summary>
    /// 券売機 Machine エージェントの統合 Facade インターフェース。
    /// IPickupFacade / PickupFacade と同構造を踏襲し、以下の責務を持つ。
    /// - ヘルスポーリングによる接続確立
    /// - active 状態の監視とイベント発火
    /// - 期限切れメニューに対する自動エラー応答（POST /machine/set-error）
    /// </summary>
    public interface IMachineFacade
    {
        // -----------------------------------------------------------------------
        // イベント
        // -----------------------------------------------------------------------

        /// <summary>接続状態変化（Connected / Disconnected / Reconnecting）</summary>
        event Action<ConnectionStatus, string> OnConnectionStatusChanged;

        /// <summary>
        /// ヘルスポーリング成功時に発火。
        /// active フラグの変化に応じて期限切れメニューへのエラー送信も行う。
        /// </summary>
        event Action<MachineStatusEvent> OnMachineStatus;

        /// <summary>active 状態が変化したとき発火（true=稼働中 / false=停止中）</summary>
        event Action<bool> OnActiveStateChanged;

        // -----------------------------------------------------------------------
        // ライフサイクル
        // -----------------------------------------------------------------------

        /// <summary>ヘルスポーリングループを開始し接続を試みる。</summary>
        Task ConnectAsync();

        /// <summary>ポーリングを停止し切断する。</summary>
        Task DisconnectAsync();

        // -----------------------------------------------------------------------
        // メンテナンス向け操作
        // -----------------------------------------------------------------------

        /// <summary>
        /// 指定したホスト・ポートへの接続確認（メンテナンス画面の接続テスト用）。
        /// ヘルスチェック成功／失敗のみを返す。
        /// </summary>
        Task<bool> TestConnectionAsync(string host, int port, bool useSecure);

        /// <summary>
        /// 1回だけヘルスチェックを実行する（メンテナンス画面の接続テストボタン用）。
        /// 内部ポーリングループに影響しない。
        /// </summary>
        Task PollHealthOnceAsync();

        // -----------------------------------------------------------------------
        // プロパティ
        // -----------------------------------------------------------------------

        /// <summary>ヘルスチェックで疎通できているか</summary>
        bool IsConnected { get; }

        /// <summary>ユーザーが有効にしているか</summary>
        bool IsEnabled { get; }

        /// <summary>最後に受信した稼働状態（true=稼働中）</summary>
        bool IsActive { get; }

        /// <summary>最後に受信した稼働状態イベント（null = 未取得）</summary>
        MachineStatusEvent LastKnownStatus { get; }
    }
}
