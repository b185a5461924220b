using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PosAgent.Models.Pickup;

namespace PosAgent.Services.Pickup
{
    /// <summary>
    /// ファームウェアManifestとバイナリを取得する処理のインターフェース。
    /// テスト時はこのインターフェースをモックして多様な状態を再現できる。
    /// </summary>
    public interface IFirmwareDownloader
    {
        /// <summary>
        /// manifest.json を取得して解析する。
        /// 以下の場合に例外をスロー：
        /// - HTTP 200 以外
        /// - JSON が解析不能
        /// - 端末タイプ PickupDevice のエントリが存在しない
        /// - sha256 が空
        /// - version が空
        /// </summary>
        Task<FirmwareManifest> FetchManifestAsync(CancellationToken ct = default);

        /// <summary>
        /// <paramref name="downloadUrl"/> からファームウェアバイナリをダウンロードする。
        /// ダウンロード後に SHA256 を検証し、一致しない場合は例外をスロー。
        /// 検証済みの一時ファイルの <see cref="Stream"/> を返す。
        /// Stream の所有権は呼び出し元が持つ（使用後に Dispose すること）。
        /// 一時ファイルは Stream と共に削除される。
        /// </summary>
        /// <param name="onProgress">
        /// ダウンロード進捗コールバック (bytesReceived, totalBytes)。
        /// </param>
        Task<Stream> DownloadFirmwareAsync(
            string downloadUrl,
            string expectedSha256,
            Action<long, long> onProgress,
            CancellationToken ct = default);
    }
}
