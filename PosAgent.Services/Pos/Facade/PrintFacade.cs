using PosAgent.Core.Utils;
using PosAgent.Models.Order;
using PosAgent.Models.Setting;
using PosAgent.Models.Shop;
using PosAgent.Services.Setting.Facade;

namespace PosAgent.Services.Pos.Facade
{
    public class PrintFacade : IPrintFacade
    {
        private readonly IPosService _posService;
        private readonly ISettingFacade _settingFacade;

        public PrintFacade(IPosService posService, ISettingFacade settingFacade)
        {
            _posService = posService;
            _settingFacade = settingFacade;
        }

        public void SetPrinter(PrinterSetting setting)
        {
            _posService.SetPrinter(setting);
        }

        public void SetPrinters(List<PrinterSetting> settings)
        {
            _posService.SetPrinters(settings);
        }

        // 주방식권이 아닌 영수증 출력
        public void PrintReceipt(string storeName, OrderDetailResponse order)
        {
            _posService.PrintRyosusho(storeName, order);
        }

        public void PrintSummaryReceipt(string storeName, OrderDetailResponse order)
        {
            _posService.PrintOrderReceipt(storeName, order);
        }

        public void PrintOrderSheet(OrderDetailResponse order)
        {
            _posService.PrintOrderSheet(order);
        }

        public void PrintSalesClosingReport(string storeName, DailySalesClosingResponse closing)
        {
            _posService.PrintSalesClosingReport(storeName, closing);
        }

        /// <summary>
        /// 주문 접수 시 주방식권 자동 출력. order_sheet_auto_print_yn=N 이 아니면 order_sheet_print_count("N장", 기본 1, 최대 5)만큼 출력.
        /// </summary>
        public void PrintOrderSheetOnAccept(OrderDetailResponse order)
        {
            RegistryUtil.TryGetValue("order_sheet_auto_print_yn", out string autoPrint);
            if (autoPrint == "N")
                return;

            RegistryUtil.TryGetValue("order_sheet_print_count", out string countStr);
            int count = 1;
            if (!string.IsNullOrEmpty(countStr) && int.TryParse(countStr.Trim().TrimEnd('장'), out int parsed) && parsed >= 1 && parsed <= 5)
                count = parsed;
            for (int i = 0; i < count; i++)
                _posService.PrintOrderSheet(order);
        }

        /// <summary>
        /// 주문 접수 시 UPCloudService에 주문 데이터 전송
        /// </summary>
        /// <remarks>
        /// UPCloud 설정 로드는 코드내 고정값
        /// 현재는 키등록의 관리 필요상 요건변경이 없을것으로 판단하여 코드 수정 후 배포진행
        /// </remarks>
        /// <param name="order">주문 정보</param>
        public async Task SendOrderForUPCloudAsync(OrderDetailResponse order)
        {
            // UPCloud 설정 로드
            var upCloudSetting = new UPCloudSetting
            {
                ClientKey = "YOUR_UPCLOUD_CLIENT_KEY",
                CompanyId = "telbetia",
                StoreCode = "1064",
                ServiceCode = "EO304"
            };

            // UPCloud POST 호출
            await _posService.SendOrderForUPCloudAsync(order, upCloudSetting);
        }
    }
}
