using System.Threading;
using System.Threading.Tasks;

namespace PosAgent.Services.Pickup
{
    /// <summary>
    /// ファームウェア自動アップデートの結果分類。
    /// ログ・通知・テストでの判別に使用する。
    /// </summary>
    public enum FirmwareAutoUpdateResult
    {
        /// <summary>取得→アップロード→適用→再起動→新バージョン確認まで完全成功。</summary>
        Updated,
        /// <summary>接続デバイスのバージョンがManifestの最新版と一致しているためスキップ。</summary>
        SkippedUpToDate,
        /// <summary>ローカル設定によりスキップ。</summary>
        SkippedDisabled,
        /// <summary>前回の試行がまだ進行中のためスキップ（多重実行防止）。</summary>
        SkippedAlreadyRunning,
        /// <summary>クールダウン時間内に再試行をスキップ（無限ループ防止）。</summary>
        SkippedRecentAttempt,
        /// <summary>接続デバイスからCurrentVersionを取得できない（旧デバイス等）。例外ではない正常終了。</summary>
        SkippedCurrentVersionUnknown,
        /// <summary>Manifest取得または検証に失敗。</summary>
        FailedManifest,
        /// <summary>ファームウェアのダウンロードに失敗。</summary>
        FailedDownload,
        /// <summary>デバイスへのアップロードに失敗。</summary>
        FailedUpload,
        /// <summary>デバイスでの適用に失敗。</summary>
        FailedApply,
        /// <summary>再起動待機中にタイムアウト。</summary>
        FailedRestartTimeout,
        /// <summary>予期しない例外。</summary>
        FailedUnexpected,
    }

    /// <summary>
    /// App接続成功時にファームウェアを自動更新する処理のインターフェース。
    /// ユーザー操作を一切必要とせず、バックグラウンドで開始できる。
    /// UIは <see cref="IsRunning"/> を参照して進捗を表示できる。
    /// 동시 실행 보호: 한 번에 1개만 진행(추가 호출은 SkippedAlreadyRunning).
    /// 도배 방지: 최소 재시도 간격 15분.
    /// </summary>
    public interface IFirmwareAutoUpdater
    {
        /// <summary>
        /// 自動更新を試みる。
        /// 成功時は <see cref="FirmwareAutoUpdateResult.Updated"/>、
        /// スキップ時は理由に応じたコードを返す。
        /// 例外を throw せず、必ず戻り値で結果を返す。
        /// </summary>
        Task<FirmwareAutoUpdateResult> TryAutoUpdateAsync(CancellationToken ct = default);

        /// <summary>
        /// 現在自動更新が進行中かどうか。
        /// UIはこのフラグをポーリングして進捗表示を制御できる。
        /// </summary>
        bool IsRunning { get; }
    }
}
