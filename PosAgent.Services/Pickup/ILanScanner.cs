using System;
using System.Threading;
using System.Threading.Tasks;

namespace PosAgent.Services.Pickup
{
    /// <summary>
    /// LAN内のPickupDeviceを探すスキャナのインターフェース。
    /// テスト時にモック差し替えが可能な抽象。
    /// </summary>
    public interface ILanScanner
    {
        /// <summary>
        /// サブネット内の全IPアドレスに対してTCP接続を試み、
        /// ポートが開いているIPを見つけたら <paramref name="onPortOpen"/> を呼び出す。
        /// さらにヘルスチェックで2xx応答を確認し、
        /// 確認できたIPを <paramref name="onHealthVerified"/> に通知する。
        /// </summary>
        /// <param name="port">接続先ポート番号</param>
        /// <param name="onPortOpen">ポートが開いた IP が見つかるたびに呼ばれるコールバック</param>
        /// <param name="onHealthVerified">ヘルスチェックが 2xx を返した IP が見つかるたびに呼ばれるコールバック</param>
        /// <param name="ct">キャンセルトークン</param>
        /// <param name="healthPath">ヘルスチェックのパス</param>
        Task ScanAsync(int port, Action<string> onPortOpen, Action<string> onHealthVerified, CancellationToken ct, string healthPath = "/pickup/health");
    }
}
