using System.Collections.Generic;
using System.Threading.Tasks;
using PosAgent.Models.Order;
using PosAgent.Models.Setting;
using PosAgent.Services.Pos.Facade;

namespace PosAgent.Services.Pos
{
    /// <summary>
    /// POSサービスのインターフェース
    /// </summary>
    public interface IPosService
    {
        /// <summary>
        /// プリンタ設定
        /// </summary>
        /// <param name="printerSetting">プリンタ設定</param>
        void SetPrinter(PrinterSetting printerSetting);

        /// <summary>
        /// プリンタ設定一覧（複数プリンタ対応）
        /// </summary>
        void SetPrinters(List<PrinterSetting> printerSettings);

        /// <summary>
        /// テスト印刷
        /// </summary>
        void PrintTest();

        /// <summary>
        /// レシート出力
        /// </summary>
        /// <param name="storeName">店舗名</param>
        /// <param name="order">注文詳細データ</param>
        void PrintOrderReceipt(string storeName, OrderDetailResponse order);


        /// <summary>
        /// 領収書出力
        /// </summary>
        /// <param name="storeName">店舗名</param>
        /// <param name="order">注文詳細データ</param>
        void PrintRyosusho(string storeName, OrderDetailResponse order);

        /// <summary>
        /// 注文書出力
        /// </summary>
        /// <param name="order">注文詳細データ</param>
        void PrintOrderSheet(OrderDetailResponse order);

        /// <summary>
        /// 日締処理
        /// </summary>
        /// <param name="storeName">店舗名</param>
        /// <param name="closing">印刷データ</param>
        void PrintSalesClosingReport(string storeName, Models.Shop.DailySalesClosingResponse closing);

        /// <summary>
        /// UPCloud への注文データ送信（非同期）
        /// </summary>
        /// <param name="order">注文詳細データ</param>
        /// <param name="setting">UPCloudテナント設定</param>
        Task SendOrderForUPCloudAsync(OrderDetailResponse order, UPCloudSetting setting);
    }
}
