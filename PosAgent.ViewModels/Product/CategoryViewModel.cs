/*
 * Holds a category's display name and a count whose setter calls OnPropertyChanged on every
 * assignment, even when the value is unchanged.
 */
using PosAgent.Core;
using PosAgent.Core.App;
using PosAgent.Models.Common;
using PosAgent.Models.Item;
using PosAgent.Models.View;
using PosAgent.Services.Item.Facade;

namespace PosAgent.ViewModels.Product
{
    // 카테고리 필터용 ViewModel
    public class CategoryViewModel : BaseViewModel
    {
        public string Name { get; set; } = string.Empty;
        
        private int _count;
        public int Count
        {
            get => _count;
            set { _count = value; OnPropertyChanged(nameof(Count)); }
        }
    }

}
