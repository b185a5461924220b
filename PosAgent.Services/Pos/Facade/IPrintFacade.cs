using System.Collections.Generic;
using System.Threading.Tasks;
using PosAgent.Models.Order;
using PosAgent.Models.Setting;
using PosAgent.Models.Shop;

namespace PosAgent.Services.Pos.Facade
{
    /// <summary>
    /// 印刷Facadeインターフェース
    /// </summary>
    public interface IPrintFacade
    {
        /// <summary>プリンタ設定</summary>
        void SetPrinter(PrinterSetting setting);

        /// <summary>プリンタ設定一覧（複数プリンタ対応）</summary>
        void SetPrinters(List<PrinterSetting> settings);

        /// <summary>レシート出力（受注時）</summary>
        void PrintReceipt(string storeName, OrderDetailResponse order);

        /// <summary>サマリーレシート出力</summary>
        void PrintSummaryReceipt(string storeName, OrderDetailResponse order);

        /// <summary>注文書出力（受注完了時）</summary>
        void PrintOrderSheet(OrderDetailResponse order);

        /// <summary>注文書出力（受付開始時）</summary>
        void PrintOrderSheetOnAccept(OrderDetailResponse order);

        /// <summary>日締レポート出力</summary>
        void PrintSalesClosingReport(string storeName, DailySalesClosingResponse closing);

        /// <summary>UPCloud 注文送信（非同期）</summary>
        Task SendOrderForUPCloudAsync(OrderDetailResponse order);
    }
}
