using PosAgent.Core;
using System.Windows.Input;

namespace PosAgent.ViewModels.Order
{
    public class PrintOptionsPopupViewModel : BaseViewModel
    {
        public ICommand PrintFullReceiptCommand { get; }
        public ICommand PrintSummaryReceiptCommand { get; }
        public ICommand ClosePopupCommand { get; }

        public string FullReceiptText { get; }
        public string SummaryReceiptText { get; }

        public PrintOptionsPopupViewModel(ICommand printFullReceiptCommand, ICommand printSummaryReceiptCommand, ICommand closePopupCommand)
        {
            // '전체(출력+닫기)' 버튼 클릭 → 주입받은 커맨드 실행 후 팝업 닫기
            PrintFullReceiptCommand = new RelayCommand(() =>
            {
                printFullReceiptCommand.Execute(null);
                ClosePopupCommand.Execute(null);
            });

            // '요약(출력+닫기)' 버튼 클릭 → 주입받은 커맨드 실행 후 팝업 닫기
            PrintSummaryReceiptCommand = new RelayCommand(() =>
            {
                printSummaryReceiptCommand.Execute(null);
                ClosePopupCommand.Execute(null);
            });

            // '취소(닫기만)' 버튼 클릭 → 주입받은 커맨드 그대로 실행
            ClosePopupCommand = closePopupCommand;
            // These are fixed labels, not localized through resources.
            FullReceiptText = "領収書";
            SummaryReceiptText = "レシート";
        }
    }
}
