using System.Threading.Tasks;
using PosAgent.Models.Machine;

namespace PosAgent.Services.Machine
{
    /// <summary>
    /// 券売機（Machineエージェント）との HTTP 通信を担当するクライアントのインターフェス定義。
    /// Pickup の IPickupHttpClient に対応する券売機側の責務。
    /// </summary>
    public interface IMachineHttpClient
    {
        /// <summary>
        /// 接続先ホスト・ポートを設定する。
        /// </summary>
        /// <param name="host">IPアドレスまたはホスト名</param>
        /// <param name="port">ポート番号</param>
        /// <param name="useSecure">HTTPS を使用する場合は true</param>
        void Configure(string host, int port, bool useSecure);

        /// <summary>
        /// ヘルスチェックを実行する。（稼働状態への依存なし）
        /// </summary>
        /// <returns>200 OK が返ってきた場合は true</returns>
        Task<bool> GetHealthAsync();

        /// <summary>
        /// 稼働状態（active フラグ）を含む詳細ヘルスレスポンスを取得する。
        /// </summary>
        /// <returns>MachineHealthResponse。取得失敗時は null</returns>
        Task<MachineHealthResponse> GetHealthDetailedAsync();
    }
}
