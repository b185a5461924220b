/*
 * Holds one filter tab's state: a fixed Prefix and TakeType given at construction, a changeable
 * Count and selection flag, and the view model shown inside its popup. Header combines prefix and
 * count, so setting Count also raises change notice for Header.
 */
using PosAgent.Core;

namespace PosAgent.ViewModels.Common
{
    public class FilterViewModel : BaseViewModel
    {
        private int _count = 0;
        public int Count
        {
            get => _count;
            set
            {
                _count = value;
                OnPropertyChanged(nameof(Count));
                // Header is computed from Count, so it must be notified too or a bound label would
                // keep the old number, e.g. "Ready 0" after Count became 3.
                OnPropertyChanged(nameof(Header));
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        // 👈 필터 식별을 위한 속성
        public string Prefix { get; }
        public string TakeType { get; }

        // "Ready 0"
        public string Header => $"{Prefix} {Count}";

        // 👇 팝업 내부에 렌더링될 ViewModel 보관
        public object ContentViewModel { get; } = new object();

        public FilterViewModel(string prefix, string takeType, object contentViewModel)
        {
            Prefix = prefix;
            TakeType = takeType;
            ContentViewModel = contentViewModel;
        }
    }
}
