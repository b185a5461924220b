/*
 * Loads the shop's option groups and keeps only options that are on sale or sold out. From them it
 * builds a pool with one option per POS id, plus a map from each POS id to every option id that
 * shares it. Group, status and search filters run over that data to rebuild DisplayedOptions, the
 * per-group counts and the totals. Each row wraps one option. A status change on a row is sent for
 * all option ids sharing its POS id, one request at a time. On success the whole screen reloads;
 * on failure the row is put back and a toast is raised.
 */
using PosAgent.Core;
using PosAgent.Core.App;
using PosAgent.Models.Common;
using PosAgent.Models.Item;
using PosAgent.Models.View;
using PosAgent.Services.Item.Facade;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace PosAgent.ViewModels.Product
{
    // 개별 옵션 항목을 나타내는 ViewModel
    public class OptionItemViewModel : BaseViewModel
    {
        /// <summary>
        /// The option this row shows; its Status is rewritten after a successful update, and
        /// OptionViewModel passes the same object that its pool and group lists reference.
        /// </summary>
        private readonly ShopOptionDto _model;
        private readonly IItemFacade _itemFacade;
        /// <summary>
        /// Returns the option ids to update together; an empty list makes the row update only its
        /// own OptionId.
        /// </summary>
        private readonly Func<List<string>> _resolveOptionIds;
        /// <summary>
        /// Awaited after a successful update while the lock is still held.
        /// </summary>
        private readonly Func<Task> _onStatusUpdated;
        private readonly Action<string> _onStatusFailed;
        /// <summary>
        /// Stays false while the constructor sets the first status, so building a row never sends a
        /// request.
        /// </summary>
        private bool _isInitialized = false;
        private readonly SemaphoreSlim _updateLock = new(1, 1);
        // The status the server has for this row: the one it was built with, then the last one sent
        // with success.
        private ViewProductStatusInfo _savedStatus;

        public string OptionId => _model.OptionId;
        public string OptionPosId => _model.OptionPosId;
        public string Name => _model.Name;
        public decimal SalePrice => _model.SalePrice;
        public string ThumbnailImageUrl => _model.ThumbnailImageUrl;
        public string GroupName { get; } // 옵션이 속한 그룹 이름

        public OptionItemViewModel(
            ShopOptionDto model,
            string groupName,
            IItemFacade itemFacade,
            Func<List<string>> resolveOptionIds,
            Func<Task> onStatusUpdated,
            Action<string> onStatusFailed)
        {
            _onStatusFailed = onStatusFailed;
            _model = model;
            GroupName = groupName;
            _itemFacade = itemFacade;
            _resolveOptionIds = resolveOptionIds;
            _onStatusUpdated = onStatusUpdated;

            // API 응답 상태값을 UI 상태값으로 변환하여 설정
            OptionStatus = model.Status switch
            {
                "ON_SALE" => ViewProductStatusInfo.OnSale,
                "SOLD_OUT" => ViewProductStatusInfo.SoldOut,
                "DISCONTINUED" => ViewProductStatusInfo.Hidden,
                "PENDING" => ViewProductStatusInfo.Hidden, // PENDING은 Hidden으로 표시
                _ => ViewProductStatusInfo.OnSale
            };
            _savedStatus = OptionStatus;

            _isInitialized = true;
        }

        private ViewProductStatusInfo _optionStatus;
        public ViewProductStatusInfo OptionStatus
        {
            get => _optionStatus;
            set
            {
                // Setting the same value raises nothing and sends nothing. Putting the old status
                // back after a failure is a different value, so it passes through here and starts
                // one more update.
                if (_optionStatus != value)
                {
                    _optionStatus = value;
                    OnPropertyChanged(nameof(OptionStatus));
                    OnPropertyChanged(nameof(IsOnSale));
                    OnPropertyChanged(nameof(IsSoldOut));

                    // 초기화 완료 후에만 서버에 업데이트
                    if (_isInitialized)
                    {
                        _ = UpdateOptionStatusOnServer();
                    }
                }
            }
        }

        /// <summary>
        /// Example: a row saved as OnSale is set to SoldOut, then back to OnSale while the first
        /// request runs. The first call sends SOLD_OUT and saves SoldOut. The second call waits on
        /// the lock, then sees that OnSale differs from the saved SoldOut and sends ON_SALE.
        /// </summary>
        private async Task UpdateOptionStatusOnServer()
        {
            // A change made while a previous request is still in flight waits for it, then sends
            // the status shown by then.
            await _updateLock.WaitAsync();

            try
            {
                // Nothing to send when the row shows what the server has, as after a refused change
                // was put back.
                var sentStatus = OptionStatus;
                if (sentStatus == _savedStatus)
                    return;

                var shopCode = AppState.Instance.ShopInfo.ShopCode;
                // If POS id P1 is shared by option A in one group and option B in another, both A
                // and B are sent, so the item changes in every group.
                var resolvedOptionIds = _resolveOptionIds();
                if (resolvedOptionIds.Count == 0)
                    resolvedOptionIds = new List<string> { _model.OptionId };

                // UI 상태값을 API 상태값으로 변환
                string newApiStatus = OptionStatus switch
                {
                    ViewProductStatusInfo.OnSale => "ON_SALE",
                    ViewProductStatusInfo.SoldOut => "SOLD_OUT",
                    ViewProductStatusInfo.Hidden => "DISCONTINUED",
                    _ => "ON_SALE"
                };

                var response = await _itemFacade.UpdateOptionsStatusAsync(shopCode, resolvedOptionIds, newApiStatus);

                if (response.IsSuccess)
                {
                    // The model and list are changed only on success; on failure OptionStatus
                    // goes back to the status the server kept.
                    _model.Status = newApiStatus;
                    _savedStatus = sentStatus;
                    // In OptionViewModel this reloads every group and rebuilds all rows, so this
                    // row is dropped from the list afterwards.
                    await _onStatusUpdated();
                }
                else
                {
                    _onStatusFailed(response.Message);
                    // Goes through the setter, which queues one more call on this lock; that call
                    // starts only after the release below.
                    OptionStatus = _savedStatus;
                }
            }
            finally
            {
                _updateLock.Release();
            }
        }

        // OptionStatus에 따른 계산 속성들
        public bool IsOnSale
        {
            get => OptionStatus == ViewProductStatusInfo.OnSale;
            // Setting false is ignored, so only a true value changes the status.
            set { if (value) OptionStatus = ViewProductStatusInfo.OnSale; }
        }

        public bool IsSoldOut
        {
            get => OptionStatus == ViewProductStatusInfo.SoldOut;
            set { if (value) OptionStatus = ViewProductStatusInfo.SoldOut; }
        }
    }
}

namespace PosAgent.ViewModels.Product
{
    // 옵션 그룹 필터용 ViewModel
    public class OptionGroupViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the real group id, or the "__ALL__" marker for the entry that shows the
        /// deduplicated pool.
        /// </summary>
        public string OptionGroupId { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;

        private int _count;
        /// <summary>
        /// Set by CalculateGroupCounts to the number of options that pass the current status and
        /// search filters.
        /// </summary>
        public int Count
        {
            get => _count;
            set { _count = value; OnPropertyChanged(nameof(Count)); }
        }
    }

    public class OptionViewModel : BaseViewModel
    {
        /// <summary>
        /// Marks the first entry of OptionGroups, which stands for the whole pool rather than one
        /// server group.
        /// </summary>
        private const string AllGroupId = "__ALL__";

        private readonly IItemFacade _itemFacade;

        #region Properties
        public ObservableCollection<OptionItemViewModel> DisplayedOptions { get; } = new();
        public ObservableCollection<OptionGroupViewModel> OptionGroups { get; } = new();

        /// <summary>
        /// Takes "All", "Sale" or "Out"; any other value filters nothing, the same as "All".
        /// </summary>
        private string _selectedStatus = "All";
        public string SelectedStatus
        {
            get => _selectedStatus;
            set
            {
                // A status change also moves the selection back to the All entry. Assigning
                // SelectedGroup refilters on its own, so ApplyAllFilters is called directly only
                // when All is already selected. Before the first load OptionGroups is empty, the
                // lookup gives null, and null is treated as All. Totals are left alone because
                // they ignore the status filter.
                if (_selectedStatus != value)
                {
                    _selectedStatus = value;
                    OnPropertyChanged(nameof(SelectedStatus));

                    // 상태 필터 변경 시 모든 그룹의 카운트를 다시 계산
                    CalculateGroupCounts();

                    // Search/상태 필터 변경은 항상 "All" 기준으로 중복 제거된 상품 풀 재검색
                    if (SelectedGroup?.OptionGroupId != AllGroupId)
                    {
                        SelectedGroup = OptionGroups.FirstOrDefault(g => g.OptionGroupId == AllGroupId);
                    }
                    else
                    {
                        ApplyAllFilters();
                    }
                }
            }
        }

        private OptionGroupViewModel? _selectedGroup;
        /// <summary>
        /// Has no equality check, so assigning the same group again refilters and rebuilds every
        /// row.
        /// </summary>
        public OptionGroupViewModel? SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                _selectedGroup = value;
                OnPropertyChanged(nameof(SelectedGroup));
                // 그룹 선택 시 즉시 상품 목록 필터링
                ApplyAllFilters();
            }
        }

        private string _searchText = string.Empty;
        /// <summary>
        /// Each change recomputes the totals, the group counts and the displayed rows, in that
        /// order, from the stored pool and groups.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // 검색 텍스트 변경 시 그룹 필터와 상태 필터를 모두 적용
                CalculateFilteredTotalCounts(); // 검색 텍스트 기준으로 TotalCount 재계산
                CalculateGroupCounts(); // 검색 텍스트 포함하여 그룹 카운트 재계산
                ApplyAllFilters();
            }
        }

        // 검색 및 필터링에 따른 실시간 카운트
        private int _totalCount = 0;
        public int TotalCount
        {
            get => _totalCount;
            set { _totalCount = value; OnPropertyChanged(nameof(TotalCount)); }
        }

        private int _onSaleCount = 0;
        public int OnSaleCount
        {
            get => _onSaleCount;
            set { _onSaleCount = value; OnPropertyChanged(nameof(OnSaleCount)); }
        }

        private int _soldOutCount = 0;
        public int SoldOutCount
        {
            get => _soldOutCount;
            set { _soldOutCount = value; OnPropertyChanged(nameof(SoldOutCount)); }
        }

        // Empty 상태 프로퍼티들
        public bool IsOptionListEmpty => DisplayedOptions.Count == 0;
        public bool IsGroupListEmpty => OptionGroups.Count == 0;

        // 토스트 메시지 이벤트
        public event Action<ViewToastMessageInfo>? SetToastMessage;

        private bool _isBusy;
        /// <summary>
        /// Assigning it also makes RefreshCommand re-check CanExecute, so the command reads as
        /// disabled during a refresh.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                RefreshCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion

        /// <summary>
        /// Groups from the last load after FilterDisplayableOptions, each holding only displayable
        /// options; groups left with none are dropped.
        /// </summary>
        private List<ShopOptionGroupDto> _allOptionGroups = new();
        /// <summary>
        /// One option per non-empty POS id, the first one met in group order. The All entry lists
        /// and counts this pool, so options without a POS id appear only under their own group.
        /// </summary>
        private List<ShopOptionDto> _optionPoolByPosId = new();
        /// <summary>
        /// Maps each POS id to the distinct option ids that share it across all groups.
        /// </summary>
        private Dictionary<string, List<string>> _optionIdsByPosId = new();

        public RelayCommand RefreshCommand { get; }
        public ICommand FilterByStatusCommand { get; }

        public OptionViewModel(IItemFacade itemFacade)
        {
            _itemFacade = itemFacade;

            // The IsBusy check inside execute stops a second run even if the command is invoked
            // while CanExecute is false; finally clears IsBusy if the load throws.
            RefreshCommand = new RelayCommand(
                execute: async () =>
                {
                    if (IsBusy) return;
                    try
                    {
                        IsBusy = true;
                        await LoadAllDataAsync();
                    }
                    finally { IsBusy = false; }
                },
                canExecute: () => !IsBusy);

            FilterByStatusCommand = new RelayCommand<string>(status =>
            {
                SelectedStatus = status;
            });

            // 초기 데이터 로드
            _ = LoadAllDataAsync();
        }

        /// <summary>
        /// The pool and id map are built before the group entries, counts and rows, because all
        /// three read them. OptionGroups is refilled with new objects while SelectedGroup keeps the
        /// old one. Filters match by OptionGroupId, so the selection still applies if that id comes
        /// back; otherwise the list comes out empty.
        /// </summary>
        private async Task LoadAllDataAsync()
        {
            var groupsResult = await _itemFacade.GetAllOptionGroupsAsync(AppState.Instance.ShopInfo.ShopCode);
            if (groupsResult.IsSuccess && groupsResult.Data != null)
            {
                _allOptionGroups = FilterDisplayableOptions(groupsResult.Data);
            }
            else
            {
                _allOptionGroups = new List<ShopOptionGroupDto>();
                // A failed load leaves no groups, so only the All entry remains and every list and
                // count comes out empty.
                ShowToastMessage("WarningIcon", groupsResult.Message);
            }

            BuildOptionPool();

            OptionGroups.Clear();
            OptionGroups.Add(new OptionGroupViewModel { OptionGroupId = AllGroupId, Name = "All" });
            foreach (var group in _allOptionGroups)
            {
                OptionGroups.Add(new OptionGroupViewModel
                {
                    OptionGroupId = group.OptionGroupId,
                    Name = group.Name
                });
            }

            CalculateFilteredTotalCounts();
            CalculateGroupCounts();

            ApplyAllFilters();
        }

        /// <summary>
        /// Replaces each group's Options in place with the displayable ones. A null option list
        /// becomes empty, and a null input gives an empty result.
        /// </summary>
        private static List<ShopOptionGroupDto> FilterDisplayableOptions(List<ShopOptionGroupDto>? groups)
        {
            var filteredGroups = new List<ShopOptionGroupDto>();
            foreach (var group in groups ?? Enumerable.Empty<ShopOptionGroupDto>())
            {
                group.Options = group.Options?.Where(IsDisplayableOption).ToList()
                    ?? new List<ShopOptionDto>();

                if (group.Options.Count > 0)
                {
                    filteredGroups.Add(group);
                }
            }

            return filteredGroups;
        }

        private static bool IsDisplayableOption(ShopOptionDto option)
        {
            return option.Status == "ON_SALE" || option.Status == "SOLD_OUT";
        }

        /// <summary>
        /// Example: group G1 has option A with POS id P1, and group G2 has option B with P1 and
        /// option C with an empty POS id. The pool is [A], the map is P1 to [A, B], and C is in
        /// neither.
        /// </summary>
        private void BuildOptionPool()
        {
            var byPosId = new Dictionary<string, ShopOptionDto>();
            var idMap = new Dictionary<string, List<string>>();

            foreach (var group in _allOptionGroups)
            {
                foreach (var option in group.Options ?? Enumerable.Empty<ShopOptionDto>())
                {
                    var posId = option.OptionPosId ?? string.Empty;
                    if (string.IsNullOrEmpty(posId)) continue;

                    if (!byPosId.ContainsKey(posId))
                        byPosId[posId] = option;

                    if (!idMap.TryGetValue(posId, out var ids))
                    {
                        ids = new List<string>();
                        idMap[posId] = ids;
                    }

                    if (!string.IsNullOrEmpty(option.OptionId) && !ids.Contains(option.OptionId))
                        ids.Add(option.OptionId);
                }
            }

            _optionPoolByPosId = byPosId.Values.ToList();
            _optionIdsByPosId = idMap;
        }

        /// <summary>
        /// Picks the pool or the selected group's options, filters them by status and search, sorts
        /// by DisplayOrder then Name, and rebuilds every row. Rows from the previous pass are
        /// dropped, though any request they started still runs to its end.
        /// </summary>
        private void ApplyAllFilters()
        {
            IEnumerable<ShopOptionDto> options;
            var isAllGroup = SelectedGroup == null || SelectedGroup.OptionGroupId == AllGroupId;

            if (isAllGroup)
            {
                options = _optionPoolByPosId;
            }
            else
            {
                var selectedGroup = _allOptionGroups.FirstOrDefault(g => g.OptionGroupId == SelectedGroup!.OptionGroupId);
                options = selectedGroup?.Options ?? Enumerable.Empty<ShopOptionDto>();
            }

            options = SelectedStatus switch
            {
                "Sale" => options.Where(o => o.Status == "ON_SALE"),
                "Out" => options.Where(o => o.Status == "SOLD_OUT"),
                _ => options
            };

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                options = options.Where(o =>
                    (!string.IsNullOrEmpty(o.Name) && o.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrEmpty(o.OptionPosId) && o.OptionPosId.Contains(SearchText, StringComparison.OrdinalIgnoreCase)));

                // Keeps the first match per OptionPosId after searching; options without a POS id
                // each stay on their own.
                options = options
                    .GroupBy(o => string.IsNullOrEmpty(o.OptionPosId) ? (object)o : o.OptionPosId)
                    .Select(g => g.First());
            }

            options = options
                .OrderBy(o => o.DisplayOrder)
                .ThenBy(o => o.Name);

            DisplayedOptions.Clear();
            // Rows in the All view get an empty group name because a pooled option may belong to
            // several groups.
            var groupName = isAllGroup
                ? string.Empty
                : SelectedGroup?.Name ?? string.Empty;

            foreach (var opt in options)
            {
                // Each row resolves its ids by POS id at the moment it sends, so it reads the id
                // map as it stands then.
                DisplayedOptions.Add(new OptionItemViewModel(
                    opt,
                    groupName,
                    _itemFacade,
                    () => GetOptionIdsForPosId(opt.OptionPosId),
                    async () => { await LoadAllDataAsync(); },
                    message => ShowToastMessage("WarningIcon", message)));
            }

            OnPropertyChanged(nameof(IsOptionListEmpty));
            OnPropertyChanged(nameof(IsGroupListEmpty));
        }

        /// <summary>
        /// Returns a copy so the caller cannot change the map; an empty or unknown POS id gives an
        /// empty list, which the row turns into its own id.
        /// </summary>
        private List<string> GetOptionIdsForPosId(string optionPosId)
        {
            if (string.IsNullOrEmpty(optionPosId))
                return new List<string>();

            return _optionIdsByPosId.TryGetValue(optionPosId, out var ids)
                ? ids.ToList()
                : new List<string>();
        }

        /// <summary>
        /// Runs the same status and search steps as ApplyAllFilters for every entry, All included,
        /// and keeps only the count.
        /// </summary>
        private void CalculateGroupCounts()
        {
            foreach (var groupVm in OptionGroups)
            {
                IEnumerable<ShopOptionDto> options;
                if (groupVm.OptionGroupId == AllGroupId)
                {
                    options = _optionPoolByPosId;
                }
                else
                {
                    var group = _allOptionGroups.FirstOrDefault(g => g.OptionGroupId == groupVm.OptionGroupId);
                    options = group?.Options ?? Enumerable.Empty<ShopOptionDto>();
                }

                options = SelectedStatus switch
                {
                    "Sale" => options.Where(o => o.Status == "ON_SALE"),
                    "Out" => options.Where(o => o.Status == "SOLD_OUT"),
                    _ => options
                };

                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    options = options.Where(o =>
                        (!string.IsNullOrEmpty(o.Name) && o.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase)) ||
                        (!string.IsNullOrEmpty(o.OptionPosId) && o.OptionPosId.Contains(SearchText, StringComparison.OrdinalIgnoreCase)));

                    options = options
                        .GroupBy(o => o.OptionPosId)
                        .Select(g => g.First());
                }

                groupVm.Count = options.Count();
            }
        }

        // 실시간 공통 수량 계산 (검색 텍스트는 반영하고, 상태 필터링은 제외)
        private void CalculateFilteredTotalCounts()
        {

            // Uses only the pool, which already holds one option per POS id. Example: if a search
            // matches three pooled options and one of them is sold out, TotalCount is 3,
            // OnSaleCount is 2 and SoldOutCount is 1.
            IEnumerable<ShopOptionDto> allOptions = _optionPoolByPosId;

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                allOptions = allOptions.Where(o =>
                    (!string.IsNullOrEmpty(o.Name) && o.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrEmpty(o.OptionPosId) && o.OptionPosId.Contains(SearchText, StringComparison.OrdinalIgnoreCase)));
            }

            // Materialized once so the three counts do not each rerun the search.
            var optionList = allOptions.ToList();
            TotalCount = optionList.Count;
            OnSaleCount = optionList.Count(o => o.Status == "ON_SALE");
            SoldOutCount = optionList.Count(o => o.Status == "SOLD_OUT");
        }

        // 토스트 메시지 표시 메서드
        private void ShowToastMessage(string messageType, string message)
        {
            // Does nothing when no handler is attached.
            SetToastMessage?.Invoke(new ViewToastMessageInfo
            {
                MessageType = messageType,
                Message = message
            });
        }
    }
}
