/*
 * Drives a membership lookup screen. A typed phone number, or the loaded profile's barcode when
 * the field is empty, is looked up, and the profile plus its stamp, point and coupon histories
 * become bindable properties. Confirmation popups then earn stamps, cancel a stamp earning, or use
 * or cancel a coupon through the facades, and each success calls RefreshUserInfo again to reload
 * counts and histories. SelectedHistoryItem carries the chosen row from opening a popup to
 * confirming it, and setting it rewrites the popup texts. IsBusy gates search and the confirm
 * commands, and lookups of a typed number are saved to a five-entry recent-search list in
 * settings.
 */
using Newtonsoft.Json;
using PosAgent.Core;
using PosAgent.Core.App;
using PosAgent.Core.Utils;
using PosAgent.Models.Common;
using PosAgent.Models.Coupon;
using PosAgent.Models.Point;
using PosAgent.Models.Stamp;
using PosAgent.Models.User;
using PosAgent.Models.View;
using PosAgent.Services.Coupon.Facade;
using PosAgent.Services.Point.Facade;
using PosAgent.Services.Setting.Facade;
using PosAgent.Services.Stamp.Facade;
using PosAgent.Services.User.Facade;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PosAgent.ViewModels.Membership;

public class MembershipViewModel : BaseViewModel
{
    /// <summary>
    /// Compared with response.Code in RefreshUserInfo. Only this code, together with the config
    /// flag and the mobile-number check, switches an unknown caller into new-customer mode instead
    /// of showing an error.
    /// </summary>
    private const string CODE_NOT_FOUND_USER = "NOT_FOUND_USER";

    private readonly IUserFacade _userFacade;
    private readonly IStampFacade _stampFacade;
    private readonly IPointFacade _pointFacade;
    private readonly ICouponFacade _couponFacade;
    private readonly ISettingFacade _settingFacade;

    /// <summary>
    /// Null means no customer is loaded. In new-customer mode it holds a locally built placeholder
    /// with no barcode.
    /// </summary>
    private GetProfileResponse? _userProfile;
    private bool _isNewCustomer;
    private string _phoneNo = string.Empty;
    /// <summary>
    /// The three history lists are filled from one merged, date-sorted list in RefreshUserInfo, so
    /// each stays newest first. They are replaced, never changed in place, so the setter's
    /// notification is what refreshes the bound views.
    /// </summary>
    private List<HistoryItemViewModel> _stampHistoryList = new();
    private List<HistoryItemViewModel> _pointHistoryList = new();
    private List<HistoryItemViewModel> _couponHistoryList = new();

    /// <summary>
    /// The stamp tab starts selected. The tab setters let at most one of these three be true at a
    /// time.
    /// </summary>
    private bool _isStampInfoTabSelected = true;
    private bool _isPointInfoTabSelected = false;
    private bool _isCouponInfoTabSelected = false;

    /// <summary>
    /// Set when a stamp-cancel or coupon popup opens and read again by the confirm commands, so it
    /// must not change while a popup is showing.
    /// </summary>
    private HistoryItemViewModel? _selectedHistoryItem;

    private bool _isPopupStampManual = false;
    private bool _isPopupStampCancel = false;
    private bool _isPopupCoupon = false;
    private bool _isPopupHistory = false;

    private string _cancelPopupMessage = string.Empty;
    private string _couponPopupTitle = string.Empty;
    private string _couponPopupMessage = string.Empty;
    private string _couponPopupConfirmButtonText = string.Empty;

    /// <summary>
    /// Written only through the private IsBusy setter, so every change also refreshes the command
    /// gates.
    /// </summary>
    private bool _isBusy;
    public RelayCommand SearchPhoneNoCommand { get; }
    public ICommand OpenPopupStampManualCommand { get; }
    public ICommand CancelPopupStampManualCommand { get; }
    public RelayCommand<string> ConfirmPopupStampManualCommand { get; }
    public ICommand ShowStampInfoCommand { get; }
    public ICommand ShowCouponInfoCommand { get; }
    public ICommand OpenPopupStampCancelCommand { get; }
    public ICommand CancelPopupStampCancelCommand { get; }
    public RelayCommand ConfirmPopupStampCancelCommand { get; }
    public ICommand OpenPopupCouponCommand { get; }
    public ICommand CancelPopupCouponCommand { get; set; }
    public RelayCommand ConfirmPopupCouponCommand { get; set; }
    public ICommand OpenPopupHistoryCommand { get; set; }
    public ICommand CancelPopupHistoryCommand { get; set; }
    public ICommand ShowPointInfoCommand { get; }

    /// <summary>
    /// Raised with the loaded profile after a successful lookup, and also with the placeholder
    /// profile in new-customer mode.
    /// </summary>
    public event Action<GetProfileResponse> OnUserInfoRetrieved;
    /// <summary>
    /// ShowToastMessage raises it. With no subscriber the message is dropped.
    /// </summary>
    public event Action<ViewToastMessageInfo> SetToastMessage;

    public string PhoneNo
    {
        get => _phoneNo;
        set { _phoneNo = value; OnPropertyChanged(); }
    }

    public GetProfileResponse? UserProfile
    {
        get => _userProfile;
        set 
        { 
            // The derived text properties read UserProfile directly, so each one is notified here.
            // A new derived property must be added to this list or the view keeps its old value.
            _userProfile = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsUserGetSuccess));
            OnPropertyChanged(nameof(PhoneNumberText));
            OnPropertyChanged(nameof(CouponCountText));
            OnPropertyChanged(nameof(StampCountText));
            OnPropertyChanged(nameof(PointBalanceText));
        }
    }

    public bool IsUserGetSuccess => UserProfile != null;

    public bool IsNewCustomer
    {
        get => _isNewCustomer;
        set { _isNewCustomer = value; OnPropertyChanged(); }
    }

    public string PhoneNumberText => UserProfile?.PhoneNumber ?? string.Empty;
    /// <summary>
    /// With no profile the counts read 0, for example "Coupons: 0".
    /// </summary>
    public string CouponCountText => $"Coupons: {UserProfile?.CouponCount ?? 0}";
    public string StampCountText => $"Stamps: {UserProfile?.StampCount ?? 0}";
    /// <summary>
    /// N0 groups thousands and drops decimals, so 12345 points show as "Points: 12,345P" under a
    /// culture that uses commas.
    /// </summary>
    public string PointBalanceText => $"Points: {UserProfile?.Points ?? 0:N0}P";

    public List<HistoryItemViewModel> StampHistoryList
    {
        get => _stampHistoryList;
        set { _stampHistoryList = value; OnPropertyChanged(); }
    }

    public List<HistoryItemViewModel> PointHistoryList
    {
        get => _pointHistoryList;
        set { _pointHistoryList = value; OnPropertyChanged(); }
    }

    public List<HistoryItemViewModel> CouponHistoryList
    {
        get => _couponHistoryList;
        set { _couponHistoryList = value; OnPropertyChanged(); }
    }

    public bool IsStampInfoTabSelected
    {
        get => _isStampInfoTabSelected;
        set
        {
            // Skipping unchanged values avoids repeat notifications when another tab setter clears
            // this one.
            if (_isStampInfoTabSelected == value) return;
            _isStampInfoTabSelected = value;
            OnPropertyChanged();
            // Only selecting a tab clears the others. Setting it false selects nothing, so all
            // three can end up false.
            if (value) { IsPointInfoTabSelected = false; IsCouponInfoTabSelected = false; }
        }
    }

    public bool IsPointInfoTabSelected
    {
        get => _isPointInfoTabSelected;
        set
        {
            if (_isPointInfoTabSelected == value) return;
            _isPointInfoTabSelected = value;
            OnPropertyChanged();
            if (value) { IsStampInfoTabSelected = false; IsCouponInfoTabSelected = false; }
        }
    }

    public bool IsCouponInfoTabSelected
    {
        get => _isCouponInfoTabSelected;
        set
        {
            if (_isCouponInfoTabSelected == value) return;
            _isCouponInfoTabSelected = value;
            OnPropertyChanged();
            if (value) { IsStampInfoTabSelected = false; IsPointInfoTabSelected = false; }
        }
    }

    public HistoryItemViewModel? SelectedHistoryItem
    {
        get => _selectedHistoryItem;
        set 
        { 
            _selectedHistoryItem = value; 
            OnPropertyChanged();
            // Popup texts follow the selected item at once, which is why the open-popup handlers
            // set this before raising a popup flag.
            UpdatePopupMessages();
        }
    }

    public string CancelPopupMessage
    {
        get => _cancelPopupMessage;
        set { _cancelPopupMessage = value; OnPropertyChanged(); }
    }

    public string CouponPopupTitle
    {
        get => _couponPopupTitle;
        set { _couponPopupTitle = value; OnPropertyChanged(); }
    }

    public string CouponPopupMessage
    {
        get => _couponPopupMessage;
        set { _couponPopupMessage = value; OnPropertyChanged(); }
    }

    public string CouponPopupConfirmButtonText
    {
        get => _couponPopupConfirmButtonText;
        set { _couponPopupConfirmButtonText = value; OnPropertyChanged(); }
    }

    public bool IsPopupStampManual
    {
        get => _isPopupStampManual;
        set { _isPopupStampManual = value; OnPropertyChanged(); }
    }

    public bool IsPopupStampCancel
    {
        get => _isPopupStampCancel;
        set { _isPopupStampCancel = value; OnPropertyChanged(); }
    }

    public bool IsPopupCoupon
    {
        get => _isPopupCoupon;
        set { _isPopupCoupon = value; OnPropertyChanged(); }
    }

    public bool IsPopupHistory
    {
        get => _isPopupHistory;
        set { _isPopupHistory = value; OnPropertyChanged(); }
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            _isBusy = value;
            OnPropertyChanged();
            // Each change re-queries CanExecute, so bound buttons disable while a request runs and
            // re-enable when the finally blocks reset the flag.
            SearchPhoneNoCommand.RaiseCanExecuteChanged();
            ConfirmPopupStampManualCommand.RaiseCanExecuteChanged();
            ConfirmPopupStampCancelCommand.RaiseCanExecuteChanged();
            ConfirmPopupCouponCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Only stores the facades and builds the commands. No data loads until SearchPhoneNoCommand
    /// runs.
    /// </summary>
    public MembershipViewModel(
        IUserFacade userFacade,
        IStampFacade stampFacade,
        IPointFacade pointFacade,
        ICouponFacade couponFacade,
        ISettingFacade settingFacade)
    {
        _userFacade = userFacade;
        _stampFacade = stampFacade;
        _pointFacade = pointFacade;
        _couponFacade = couponFacade;
        _settingFacade = settingFacade;

        // Search and the three confirm commands are gated on !IsBusy. The open, cancel and tab
        // commands stay enabled.
        SearchPhoneNoCommand = new RelayCommand(RefreshUserInfo, () => !IsBusy);

        OpenPopupStampManualCommand = new RelayCommand(() => IsPopupStampManual = true);
        CancelPopupStampManualCommand = new RelayCommand(() => IsPopupStampManual = false);
        // The view passes the typed stamp count as text in the command parameter, and SaveStamp
        // does the parsing.
        ConfirmPopupStampManualCommand = new RelayCommand<string>(
            async (string count) => await SaveStamp(count), 
            _ => !IsBusy
        );

        ShowStampInfoCommand = new RelayCommand(() => SetSelectedTab("Stamp"));
        ShowPointInfoCommand = new RelayCommand(() => SetSelectedTab("Point"));
        ShowCouponInfoCommand = new RelayCommand(() => SetSelectedTab("Coupon"));

        // Open commands receive the clicked history row and may refuse it, so the popup flag is
        // set inside the handler instead of directly.
        OpenPopupStampCancelCommand = new RelayCommand<HistoryItemViewModel>(RequestOpenPopupStampCancel);
        CancelPopupStampCancelCommand = new RelayCommand(() => IsPopupStampCancel = false);
        ConfirmPopupStampCancelCommand = new RelayCommand(
            async () => await CancelStamp(),
            () => !IsBusy
        );

        OpenPopupCouponCommand = new RelayCommand<HistoryItemViewModel>(RequestOpenPopupCoupon);
        CancelPopupCouponCommand = new RelayCommand(() => IsPopupCoupon = false);
        ConfirmPopupCouponCommand = new RelayCommand(
            async () => await UseOrCancelCoupon(),
            () => !IsBusy
        );

        OpenPopupHistoryCommand = new RelayCommand(() => IsPopupHistory = true);
        CancelPopupHistoryCommand = new RelayCommand(() => IsPopupHistory = false);
    }

    private void SetSelectedTab(string tabName)
    {
        // Assigning all three in turn works with the setters' mutual clearing. For "Point", Stamp
        // becomes false, Point true clears Coupon, and the last assignment changes nothing. Any
        // other name leaves every tab unselected.
        IsStampInfoTabSelected = tabName == "Stamp";
        IsPointInfoTabSelected = tabName == "Point";
        IsCouponInfoTabSelected = tabName == "Coupon";
    }

    private async void RefreshUserInfo()
    {
        var searchNo = PhoneNo;
        // An empty field falls back to the loaded profile's barcode. This is how the refresh after
        // an action reloads the same customer once PhoneNo has been cleared. With neither a number
        // nor a barcode, an empty string is sent.
        if (string.IsNullOrEmpty(PhoneNo)) searchNo = UserProfile?.Barcode ?? string.Empty;

        var response = await _userFacade.GetProfileAsync(AppState.Instance.ShopInfo!.ShopCode, searchNo);

        if (!response.IsSuccess || response.Data == null)
        {
            // New-customer mode needs the feature flag, this exact not-found code and a number
            // that passes the mobile check. Any other failure clears the screen and shows the
            // server message or the default text. PhoneNo keeps the typed number on the
            // new-customer path.
            if (AppConfig.IsUnregisteredMembershipStampEnabled &&
                response.Code == CODE_NOT_FOUND_USER &&
                PhoneNumberUtil.IsKoreanMobile(searchNo))
            {
                EnterNewCustomerMode(searchNo);
                return;
            }

            ShowToastMessage("WarningIcon", response.Message ?? "Failed to retrieve user information.");
            // Clearing the profile also turns IsUserGetSuccess false through the UserProfile
            // setter.
            UserProfile = null;
            IsNewCustomer = false;
            StampHistoryList = new List<HistoryItemViewModel>();
            PointHistoryList = new List<HistoryItemViewModel>();
            CouponHistoryList = new List<HistoryItemViewModel>();
        }
        else
        {
            IsNewCustomer = false;
            UserProfile = response.Data;
            // Subscribers are notified before the histories load, while the lists still hold
            // whatever they held before this search.
            OnUserInfoRetrieved?.Invoke(UserProfile);

            // The three history requests start together and are awaited as a group. The later
            // awaits on each task only read results that have already completed.
            var stampTask = _stampFacade.GetStampHistoryAsync(AppState.Instance.ShopInfo.ShopCode, searchNo, 0, 100);
            var pointTask = _pointFacade.GetPointHistoryAsync(AppState.Instance.ShopInfo.ShopCode, searchNo, 0, 100);
            var couponTask = _couponFacade.GetHistoryAsync(AppState.Instance.ShopInfo.ShopCode, searchNo, 0, 100);

            await Task.WhenAll(stampTask, pointTask, couponTask);

            var allHistory = new List<HistoryItemViewModel>();

            // 스탬프 통합
            var stampResponse = await stampTask;
            // A failed response, or one with no data, is skipped. That list then ends up empty
            // while the others still load.
            if (stampResponse.IsSuccess && stampResponse.Data != null)
            {
                // Stamp rows use ReferenceId as Id, and CancelStamp later sends that value as
                // RewardId.
                allHistory.AddRange(stampResponse.Data.Content.Select(s => new HistoryItemViewModel
                {
                    Id = s.ReferenceId,
                    Status = s.Status,
                    Type = "스탬프",
                    NumericAmount = s.StampCount,
                    Date = s.OccurredAt,
                    IsCancelable = s.IsCancelable
                }));
            }

            // 포인트 통합
            var pointResponse = await pointTask;
            if (pointResponse.IsSuccess && pointResponse.Data != null)
            {
                // Point rows set no IsCancelable, so they keep the HistoryItemViewModel default.
                allHistory.AddRange(pointResponse.Data.Content.Select(p => new HistoryItemViewModel
                {
                    Id = p.PointId,
                    Status = p.Status,
                    Type = "포인트",
                    NumericAmount = p.Amount,
                    Date = p.CreatedAt,
                }));
            }

            // 쿠폰 통합
            var couponResponse = await couponTask;
            if (couponResponse.IsSuccess && couponResponse.Data != null)
            {
                // Coupon rows use CouponNo as Id for the use and cancel-use calls. Their date
                // comes from UsedAt, then IssuedAt, then DateTime.MinValue, so undated coupons
                // sort last.
                allHistory.AddRange(couponResponse.Data.Content.Select(c => new HistoryItemViewModel
                {
                    Id = c.CouponNo,
                    Status = c.Status,
                    Type = "쿠폰",
                    RawTitle = c.Title,
                    Date = c.UsedAt ?? c.IssuedAt ?? DateTime.MinValue
                }));
            }

            // Sorting once before splitting leaves each per-type list newest first. The split
            // relies on the same type tags assigned in the three mappings above.
            var sortedList = allHistory.OrderByDescending(h => h.Date).ToList();
            StampHistoryList = sortedList.Where(h => h.Type == "스탬프").ToList();
            PointHistoryList = sortedList.Where(h => h.Type == "포인트").ToList();
            CouponHistoryList = sortedList.Where(h => h.Type == "쿠폰").ToList();

            // The typed number is recorded before the field is cleared. Later refreshes with an
            // empty field then go through the barcode fallback above and record nothing.
            if (searchNo == PhoneNo) SetRegistry(UserProfile.Nickname, searchNo);
            PhoneNo = string.Empty;
        }
    }

    private void EnterNewCustomerMode(string phoneNo)
    {
        IsNewCustomer = true;
        // A placeholder with zero counts and no barcode, so SaveStamp addresses this customer by
        // PhoneNumber. The nickname is a fixed placeholder label.
        UserProfile = new GetProfileResponse
        {
            Nickname = "신규 고객",
            PhoneNumber = phoneNo,
            CouponCount = 0,
            StampCount = 0,
            Points = 0
        };
        StampHistoryList = new List<HistoryItemViewModel>();
        PointHistoryList = new List<HistoryItemViewModel>();
        CouponHistoryList = new List<HistoryItemViewModel>();
        OnUserInfoRetrieved?.Invoke(UserProfile);
    }

    private async Task SaveStamp(string stampCountText)
    {
        if (IsBusy) return;
        // Rejects anything that is not a positive whole number: "3" earns 3, while "", "abc", "0"
        // and "-2" only show a warning.
        if (!int.TryParse(stampCountText, out int count) || count <= 0)
        {
            ShowToastMessage("WarningIcon", "Please enter a valid stamp count.");
            return;
        }

        try
        {
            IsBusy = true;
            // New customers are always addressed by phone number. Known customers use the barcode
            // when present, otherwise the phone number.
            var target = IsNewCustomer
                ? (UserProfile?.PhoneNumber ?? string.Empty)
                : (!string.IsNullOrEmpty(UserProfile?.Barcode) ? UserProfile.Barcode : (UserProfile?.PhoneNumber ?? string.Empty));
            
            var request = new PostEarnStampRequest
            {
                ProjectId = AppState.Instance.ProjectId,
                ShopCode = AppState.Instance.ShopInfo!.ShopCode,
                UserSearchNo = string.IsNullOrEmpty(target) ? string.Empty : NorvovexUtil.Encrypt(target),
                StampCount = count,
                OrderId = $"manual-{DateTime.Now:yyyyMMddHHmmssfff}",
                RequestSource = "AGENT",
                Items = null
            };
            var response = await _stampFacade.PostEarnStampAsync(request);
            if (response.IsSuccess)
            {
                // On failure the popup stays open and the server message is shown, so the count
                // can be sent again.
                IsPopupStampManual = false;
                ShowToastMessage("CheckmarkGreenIcon", $"Earned {count} stamps.");
                // RefreshUserInfo returns void and is not awaited, so the reload continues after
                // the finally block has already reset IsBusy.
                RefreshUserInfo();
            }
            else ShowToastMessage("WarningIcon", response.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task CancelStamp()
    {
        // The selected item is the stamp row chosen in RequestOpenPopupStampCancel.
        if (SelectedHistoryItem == null || IsBusy) return;
        try
        {
            IsBusy = true;
            var request = new PostCancelStampRequest { RewardId = SelectedHistoryItem.Id };
            var response = await _stampFacade.PostCancelStampAsync(request);
            if (response.IsSuccess)
            {
                IsPopupStampCancel = false;
                ShowToastMessage("CheckmarkRedIcon", "Stamp earning cancelled.");
                RefreshUserInfo();
            }
            else ShowToastMessage("WarningIcon", response.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task UseOrCancelCoupon()
    {
        if (SelectedHistoryItem == null || IsBusy) return;
        try
        {
            IsBusy = true;
            var (projectId, shopCode, requestSource) = (AppState.Instance.ProjectId, AppState.Instance.ShopInfo!.ShopCode, "AGENT");
            bool success = false;
            string errorMessage = "Operation failed.";


            // Status picks the action: an ISSUED coupon is used, and a USED coupon has its use
            // cancelled. Any other status matches neither branch and ends with the generic
            // "Operation failed." warning.
            if (SelectedHistoryItem.Status == "ISSUED")
            {
                var request = new PostUseWithoutItemCouponRequest
                {
                    ProjectId = projectId,
                    ShopCode = shopCode,
                    RequestSource = requestSource
                };
                var response = await _couponFacade.PostUseWithoutItemAsync(SelectedHistoryItem.Id, request);
                if (response.IsSuccess) { success = true; ShowToastMessage("CheckmarkGreenIcon", "Coupon used successfully."); }
                else errorMessage = response.Message;
            }
            else if (SelectedHistoryItem.Status == "USED")
            {
                var request = new PutUseCancelCouponRequest
                {
                    ProjectId = projectId,
                    ShopCode = shopCode,
                    RequestSource = requestSource
                };
                var response = await _couponFacade.PutUseCancelAsync(SelectedHistoryItem.Id, request);
                if (response.IsSuccess) { success = true; ShowToastMessage("CheckmarkRedIcon", "Coupon use cancelled."); }
                else errorMessage = response.Message;
            }

            if (!success) ShowToastMessage("WarningIcon", errorMessage);

            // Unlike the stamp popups, this one closes whether or not the call succeeded.
            IsPopupCoupon = false;
            if (success) RefreshUserInfo();
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void RequestOpenPopupStampCancel(HistoryItemViewModel item)
    {
        // Rows that are not stamps are ignored without a message.
        if (item.Type != "스탬프") return;
        SelectedHistoryItem = item;
        IsPopupStampCancel = true;
    }

    private void RequestOpenPopupCoupon(HistoryItemViewModel item)
    {
        // Only coupon rows in ISSUED or USED state open the popup, which keeps UseOrCancelCoupon
        // on one of its two branches.
        if (item.Type != "쿠폰" || (item.Status != "ISSUED" && item.Status != "USED"))
        {
            ShowToastMessage("WarningIcon", "This coupon cannot be used or cancelled.");
            return;
        }
        SelectedHistoryItem = item;
        IsPopupCoupon = true;
    }

    private void UpdatePopupMessages()
    {
        // Clearing the selection empties all popup texts.
        if (SelectedHistoryItem == null)
        {
            CancelPopupMessage = string.Empty;
            CouponPopupTitle = string.Empty;
            CouponPopupMessage = string.Empty;
            CouponPopupConfirmButtonText = string.Empty;
            return;
        }

        // Built for every selected item, but only the stamp-cancel popup shows it.
        CancelPopupMessage = $"Are you sure you want to cancel this {SelectedHistoryItem.ViewStatusText}?";

        // Non-coupon items leave the coupon texts from the previous coupon selection in place.
        if (SelectedHistoryItem.Type == "쿠폰")
        {
            if (SelectedHistoryItem.Status == "ISSUED")
            {
                CouponPopupTitle = "Use Coupon";
                CouponPopupMessage = $"Do you want to use this {SelectedHistoryItem.ViewStatusText} coupon?";
                CouponPopupConfirmButtonText = "Use";
            }
            else
            {
                // Any status other than ISSUED lands here. Through RequestOpenPopupCoupon that can
                // only be USED.
                CouponPopupTitle = "Cancel Coupon Use";
                CouponPopupMessage = $"Do you want to cancel the use of this {SelectedHistoryItem.ViewStatusText} coupon?";
                CouponPopupConfirmButtonText = "Cancel Use";
            }
        }
    }

    private void SetRegistry(string name, string phoneNo)
    {
        // The recent-search list is stored as one JSON string under a single setting key. A blank
        // value, or JSON that deserializes to null, starts a new empty list.
        string? json = _settingFacade.GetValue("searched_user_list_json");
        List<ViewSearchedUser> cachedUsers = !string.IsNullOrWhiteSpace(json)
            ? JsonConvert.DeserializeObject<List<ViewSearchedUser>>(json) ?? new List<ViewSearchedUser>()
            : new List<ViewSearchedUser>();

        // 중복 번호 제거 후 최신순 Insert
        cachedUsers.RemoveAll(u => u.PhoneNo == phoneNo);
        // Removing the number first and inserting at index 0 keeps each number once, newest first.
        // With A,B,C,D,E stored, searching C gives C,A,B,D,E. Searching a new F gives F,A,B,C,D,
        // because the trim below drops E.
        cachedUsers.Insert(0, new ViewSearchedUser { Name = name, PhoneNo = phoneNo });
        if (cachedUsers.Count > 5) cachedUsers = cachedUsers.Take(5).ToList();

        string jsonUpdated = JsonConvert.SerializeObject(cachedUsers);
        _settingFacade.SetValue("searched_user_list_json", jsonUpdated);
    }

    private void ShowToastMessage(string messageType, string message)
    {
        // Packs an icon key, such as WarningIcon, and the text for the view to display.
        var toast = new ViewToastMessageInfo
        {
            MessageType = messageType,
            Message = message
        };
        SetToastMessage?.Invoke(toast);
    }
}
