using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PosAgent.Models.Pickup;

namespace PosAgent.Services.Pickup
{
    /// <summary>
    /// Pickup APIとのHTTP通信を行うクライアントのインターフェース
    /// </summary>
    public interface IPickupHttpClient
    {
        /// <summary>
        /// 接続先ホストとポートを設定する
        /// </summary>
        /// <param name="host">IPアドレスまたはホスト名</param>
        /// <param name="port">ポート番号</param>
        /// <param name="useSecure">HTTPS使用フラグ</param>
        void Configure(string host, int port, bool useSecure);

        /// <summary>
        /// 注文を登録する
        /// </summary>
        /// <param name="request">登録リクエスト</param>
        /// <returns>成功した場合はtrue</returns>
        Task<bool> PostRegisterAsync(PickupRegisterRequest request);

        /// <summary>
        /// 注文をキャンセルする
        /// </summary>
        /// <param name="orderNo">注文番号</param>
        /// <returns>成功した場合はtrue</returns>
        Task<bool> PostCancelAsync(string orderNo);

        /// <summary>
        /// 注文を受取完了させる
        /// </summary>
        /// <param name="orderNo">注文番号</param>
        /// <param name="by">完了者</param>
        /// <returns>成功した場合はtrue</returns>
        Task<bool> PostCompleteAsync(string orderNo, string by);

        /// <summary>
        /// ヘルスチェックを実行する
        /// </summary>
        /// <returns>サーバーが正常な場合はtrue</returns>
        Task<bool> GetHealthAsync();

        /// <summary>
        /// バージョンを含む詳細ヘルスレスポンスを取得する
        /// </summary>
        /// <returns>PickupHealthResponse。取得失敗時はnull</returns>
        Task<PickupHealthResponse> GetHealthDetailedAsync();

        /// <summary>
        /// Edge デバイスにファームウェアバイナリをアップロードする。
        /// </summary>
        /// <param name="firmwareStream">アップロードするファームウェアバイナリのストリーム</param>
        /// <param name="fileName">ファームウェアのファイル名</param>
        /// <param name="sha256">Manifestに記載された SHA256 ハッシュ</param>
        /// <param name="targetVersion">更新対象バージョン（Manifestから）</param>
        /// <param name="onProgress">送信進捗通知コールバック (bytesSent, totalBytes)</param>
        /// <param name="ct">キャンセルトークン</param>
        Task<FirmwareUploadResponse> UploadFirmwareAsync(
            Stream firmwareStream,
            string fileName,
            string sha256,
            string targetVersion,
            Action<long, long> onProgress,
            CancellationToken ct = default);

        /// <summary>
        /// Edge デバイスの現在のファームウェア更新ステータスを取得する。
        /// </summary>
        /// <param name="ct">キャンセルトークン</param>
        Task<FirmwareStatusResponse> GetFirmwareStatusAsync(CancellationToken ct = default);

        /// <summary>
        /// Edge デバイスのファームウェア情報を取得する。
        /// </summary>
        /// <param name="ct">キャンセルトークン</param>
        Task<FirmwareInfoResponse> GetFirmwareInfoAsync(CancellationToken ct = default);

        /// <summary>
        /// Edge デバイスの現在状態スナップショットを取得する。
        /// </summary>
        /// <param name="ct">キャンセルトークン</param>
        Task<List<PickupActiveOrder>> GetActiveOrdersAsync(CancellationToken ct = default);
    }
}
