/*
 * Backs a product list screen. It loads every item of the current shop in one facade call, builds
 * a category list, and derives the visible list and the counters in memory from three filters:
 * status, category and search text. The status counters apply only the search text, so each shows
 * what its status button would yield. Category counts apply status and search but not the
 * category. Each displayed product gets a callback that reloads everything and one that raises a
 * warning toast.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using PosAgent.Core;
using PosAgent.Core.App;
using PosAgent.Models.Item;
using PosAgent.Models.View;
using PosAgent.Services.Item.Facade;

namespace PosAgent.ViewModels.Product
{
    public class ProductViewModel : BaseViewModel
    {
        private readonly IItemFacade _itemFacade;

        public RelayCommand RefreshCommand { get; }

        public event System.Action<ViewToastMessageInfo>? SetToastMessage;

        /// <summary>
        /// This is the single source for all filtering and counting. A successful load replaces it
        /// and a failed load empties it.
        /// </summary>
        private List<ItemSummary> _allProducts = new();

        public List<OptionSummary> AllOptions { get; private set; } = new();

        public ObservableCollection<ProductDetailViewModel> DisplayedProducts { get; } = new();
        public ObservableCollection<CategoryViewModel> Categories { get; } = new();

        /// <summary>
        /// The switches recognise "Sale", "Out" and "Hidden". Any other value, including "All",
        /// applies no status filter.
        /// </summary>
        private string _selectedStatus = "All"; // By default, display all products
        public string SelectedStatus
        {
            get => _selectedStatus;
            set
            {
                if (_selectedStatus == value) return;
                _selectedStatus = value;
                OnPropertyChanged();
                CalculateCategoryCounts();

                // If a specific category is selected, switching to "All" filters through the
                // SelectedCategory setter. Otherwise it filters directly, so the list is rebuilt
                // once either way. With no categories loaded, FirstOrDefault yields null, and null
                // is treated as no category filter.
                if (SelectedCategory?.Name != "All")
                {
                    SelectedCategory = Categories.FirstOrDefault(c => c.Name == "All");
                }
                else
                {
                    ApplyAllFilters();
                }
            }
        }

        private CategoryViewModel _selectedCategory;
        public CategoryViewModel SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                // There is no equality guard, so reassigning the same category still rebuilds the
                // list.
                _selectedCategory = value;
                OnPropertyChanged();
                ApplyAllFilters(); // Category changed, apply all filters
            }
        }

        private string _searchText = string.Empty;

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged();
                // Totals must be updated before the list because none of these calls depend on
                // each other, and search affects all three.
                CalculateFilteredTotalCounts(); // Update store-wide key indicator counts
                CalculateCategoryCounts();      // Update categories in the same scope
                ApplyAllFilters();
            }
        }



        /// <summary>
        /// These four counters are set only by CalculateFilteredTotalCounts and ignore the status
        /// and category filters.
        /// </summary>
        private int _totalCount;
        public int TotalCount { get => _totalCount; set { _totalCount = value; OnPropertyChanged(); } }

        private int _onSaleCount;
        public int OnSaleCount { get => _onSaleCount; set { _onSaleCount = value; OnPropertyChanged(); } }

        private int _soldOutCount;
        public int SoldOutCount { get => _soldOutCount; set { _soldOutCount = value; OnPropertyChanged(); } }

        private int _hiddenCount;
        public int HiddenCount { get => _hiddenCount; set { _hiddenCount = value; OnPropertyChanged(); } }



        public ICommand FilterByStatusCommand { get; }

        // --- Helper properties to control panel visibility ---
        public bool IsProductListEmpty => DisplayedProducts.Count == 0;
        public bool IsCategoryListEmpty => Categories.Count == 0;

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                _isBusy = value;
                OnPropertyChanged();
                // Raising CanExecuteChanged here disables the refresh command for as long as a
                // load runs.
                RefreshCommand.RaiseCanExecuteChanged();
            }
        }

        public ProductViewModel(IItemFacade itemFacade)
        {
            _itemFacade = itemFacade;

            RefreshCommand = new RelayCommand(async () =>
            {
                // This guard backs up the canExecute predicate in case the command is invoked
                // while a load is running.
                if (IsBusy) return;
                try
                {
                    IsBusy = true;
                    await LoadAllDataAsync();
                }
                finally
                {
                    IsBusy = false;
                }
            }, () => !IsBusy);

            FilterByStatusCommand = new RelayCommand<string>(status => { SelectedStatus = status; });

            // The initial load does not set IsBusy, so refresh stays enabled while it runs.
            _ = LoadAllDataAsync(); // Call _ = to reduce warnings for async void
        }

        // --- Core interface: single load, call API only once ---
        private async Task LoadAllDataAsync()
        {
            var response = await _itemFacade.GetAllItemsAsync(AppState.Instance.ShopInfo.ShopCode);
            // A failed response or null data empties the list, so the screen shows no products and
            // only the "All" category.
            if (response.IsSuccess && response.Data != null)
            {
                _allProducts = response.Data;
            }
            else
            {
                _allProducts.Clear();
            }

            // Extract all categories and sort them by category display order
            var uniqueCategories = _allProducts
                .GroupBy(p => p.CategoryName)
                .Select(g => new { Name = g.Key, DisplayOrder = g.First().CategoryDisplayOrder })
                .OrderBy(c => c.DisplayOrder)
                .Select(c => new CategoryViewModel { Name = c.Name });


            // Categories are rebuilt with "All" first. The query above runs only here, when
            // enumerated, and orders categories by the CategoryDisplayOrder of the first item in
            // each group. For example, Drinks at order 2 and Food at order 1 give All, Food,
            // Drinks.
            Categories.Clear();
            Categories.Add(new CategoryViewModel { Name = "All" });

            foreach (var category in uniqueCategories)
            {
                Categories.Add(category);
            }

            // Calculate total counts after data loading is complete
            CalculateFilteredTotalCounts();
            // Counts are computed before the list so both reflect the freshly loaded data.
            CalculateCategoryCounts();
            ApplyAllFilters(); // Initial load performs filtering
        }

        // --- Core logic: all filtering happens here ---
        private void ApplyAllFilters()
        {
            var filteredStream = _allProducts.AsEnumerable();

            filteredStream = SelectedStatus switch
            {
                "Sale" => filteredStream.Where(p => p.Status == "ON_SALE"),
                "Out" => filteredStream.Where(p => p.Status == "SOLD_OUT"),
                "Hidden" => filteredStream.Where(p => p.Status == "DISCONTINUED" || p.Status == "PENDING"),
                _ => filteredStream
            };

            // The comparison is by Name, so a CategoryViewModel kept from before a reload still
            // filters correctly.
            if (SelectedCategory != null && SelectedCategory.Name != "All")
            {
                filteredStream = filteredStream.Where(p => p.CategoryName == SelectedCategory.Name);
            }

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // This is a case-insensitive substring match, so "tea" matches "Green Tea".
                filteredStream = filteredStream.Where(p => p.ItemName.Contains(SearchText, StringComparison.OrdinalIgnoreCase));
            }

            // Sorting is by category order, then CategoryPosId, then the item's own DisplayOrder.
            filteredStream = filteredStream
                .OrderBy(p => p.CategoryDisplayOrder)
                .ThenBy(p => p.CategoryPosId)
                .ThenBy(p => p.DisplayOrder);


            var finalProductList = filteredStream.ToList();


            // Every filter change recreates all item view models. Their reload callback calls
            // LoadAllDataAsync, which ends by calling this method again.
            DisplayedProducts.Clear();
            foreach (var product in finalProductList)
            {
                DisplayedProducts.Add(new ProductDetailViewModel(
                    product,
                    _itemFacade,
                    async () => await LoadAllDataAsync(),
                    message => ShowToastMessage("WarningIcon", message)
                ));
            }

            // These computed properties are not tied to collection events, so they must be
            // notified by hand after each rebuild.
            OnPropertyChanged(nameof(IsProductListEmpty));
            OnPropertyChanged(nameof(IsCategoryListEmpty));
        }

        // --- Count calculation methods ---

        private void CalculateCategoryCounts()
        {
            // This mirrors the status and search filters of ApplyAllFilters without the category
            // filter, so each category's count equals the list size shown when that category is
            // picked.
            var filteredWithoutCategory = _allProducts.AsEnumerable();

            // 同样添加对所有状态的过滤，确保左侧分类计数与查找结果一致
            filteredWithoutCategory = SelectedStatus switch
            {
                "Sale" => filteredWithoutCategory.Where(p => p.Status == "ON_SALE"),
                "Out" => filteredWithoutCategory.Where(p => p.Status == "SOLD_OUT"),
                "Hidden" => filteredWithoutCategory.Where(p => p.Status == "DISCONTINUED" || p.Status == "PENDING"), // 包含PENDING
                _ => filteredWithoutCategory
            };
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                filteredWithoutCategory = filteredWithoutCategory.Where(p => p.ItemName.Contains(SearchText, StringComparison.OrdinalIgnoreCase));
            }

            var filteredList = filteredWithoutCategory.ToList();

            // Group by category and count
            var aggregateDict = filteredList
                .GroupBy(p => p.CategoryName)
                .ToDictionary(g => g.Key, g => g.Count());

            // "All" gets the full filtered count, and categories with no matches get 0. For
            // example, a search matching 3 drinks gives All 3, Drinks 3, Food 0.
            foreach (var cat in Categories)
            {
                if (cat.Name == "All")
                {
                    cat.Count = filteredList.Count;
                    continue;
                }
                cat.Count = aggregateDict.GetValueOrDefault(cat.Name, 0);
            }
        }

        private void CalculateFilteredTotalCounts()
        {
            var filteredProducts = _allProducts.AsEnumerable();

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                filteredProducts = filteredProducts.Where(p => p.ItemName.Contains(SearchText, StringComparison.OrdinalIgnoreCase));
            }

            var filteredList = filteredProducts.ToList();

            TotalCount = filteredList.Count;
            OnSaleCount = filteredList.Count(p => p.Status == "ON_SALE");
            SoldOutCount = filteredList.Count(p => p.Status == "SOLD_OUT");
            // "Hidden" counts both DISCONTINUED and PENDING. TotalCount exceeds the sum of the
            // three counters when items have other statuses.
            HiddenCount = filteredList.Count(p => p.Status == "DISCONTINUED" || p.Status == "PENDING");
        }

        private void ShowToastMessage(string messageType, string message)
        {
            // The toast is shown only if the view has subscribed to SetToastMessage.
            SetToastMessage?.Invoke(new ViewToastMessageInfo
            {
                MessageType = messageType,
                Message = message
            });
        }
    }
}
