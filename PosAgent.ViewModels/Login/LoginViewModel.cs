/*
 * Drives the login screen. Email and Password bind to the view, and LoginCommand runs Login, which
 * signs in and stores the token, project data, feature toggles and shop info in the shared
 * AppState and AppConfig. It then ensures a default pickup notification sound, saves or clears the
 * auto-login settings and navigates to the order page. The constructor reads saved settings and
 * may start a login at once. IsBusy blocks overlapping logins.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using PosAgent.Core;
using PosAgent.Core.App;
using PosAgent.Core.Interfaces;
using PosAgent.Core.Utils;
using PosAgent.Models.Common;
using PosAgent.Models.Setting;
using PosAgent.Services.Auth.Facade;
using PosAgent.Services.Setting.Facade;
using PosAgent.Services.Shop.Facade;

namespace PosAgent.ViewModels.Login
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Nullable because it arrives after construction through InitializeNavigation; while it is
        /// null the navigate call at the end of Login does nothing.
        /// </summary>
        private INavigationService? _navigationService;
        /// <summary>
        /// Used only to resolve IShopFacade at login time.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly IAuthFacade _authFacade;
        private readonly ISettingFacade _settingFacade;

        private string _email = string.Empty;
        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
                // Both Email and Password setters notify CanLogin, since it is derived from the
                // two of them.
                OnPropertyChanged(nameof(CanLogin));
            }
        }

        private string _password = string.Empty;
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
                OnPropertyChanged(nameof(CanLogin));
            }
        }

        private string _errorMessage = string.Empty;
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        private bool _isCheckedAutoLogin;
        public bool IsCheckedAutoLogin
        {
            get => _isCheckedAutoLogin;
            set
            {
                _isCheckedAutoLogin = value;
                OnPropertyChanged(nameof(IsCheckedAutoLogin));
            }
        }

        public RelayCommand LoginCommand { get; }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                // The setter is private, so only Login toggles it; each change re-queries
                // LoginCommand's can-execute so a bound button disables while a request runs.
                LoginCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// True only when both fields have non-whitespace text, e.g. Email "a@b" with Password "
        /// " gives false.
        /// </summary>
        public bool CanLogin => !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Password);

        /// <summary>
        /// Read straight from AppConfig with no change notice, so the view sees the values present
        /// when it binds.
        /// </summary>
        public string EnvironmentName => AppConfig.EnvironmentName;
        public bool IsEnvironmentLabelVisible => AppConfig.IsEnvironmentLabelVisible;

        public LoginViewModel(IServiceProvider serviceProvider, IAuthFacade authFacade, ISettingFacade settingFacade)
        {
            _serviceProvider = serviceProvider;
            _authFacade = authFacade;
            _settingFacade = settingFacade;

            // The command's can-execute is !IsBusy, not CanLogin, so an empty form can still be
            // submitted and the sign-in result decides.
            LoginCommand = new RelayCommand(async () => await Login(), () => !IsBusy);

            // Auto Login
            var autoLoginYn = _settingFacade.GetValue("auto_login_yn");
            // Only the exact string "Y" turns auto login on; saved email and password are applied
            // only when non-empty, and login starts only if both end up filled.
            if (autoLoginYn == "Y")
            {
                IsCheckedAutoLogin = true;
                var email = _settingFacade.GetValue("email");
                if (!string.IsNullOrEmpty(email)) Email = email;
                var password = _settingFacade.GetValue("password");
                if (!string.IsNullOrEmpty(password)) Password = password;

                // This login starts before the constructor returns, so InitializeNavigation cannot
                // have been called yet; if _navigationService is still null when sign-in succeeds,
                // no navigation happens.
                if (CanLogin) LoginCommand.Execute(null);
            }
        }

        public void InitializeNavigation(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        private async Task Login()
        {
            // Returns early if a login is already running, even when Execute is called without
            // checking can-execute.
            if (IsBusy) return;

            try
            {
                // Set inside try so the finally resets it on every exit, including the early
                // returns and thrown exceptions.
                IsBusy = true;

                ApiResponse<Models.Auth.PostSignInResponse> signInResult =
                    await _authFacade.LoginAsync(Email, Password);

                // Success needs both the flag and non-null Data; otherwise the server's message is
                // shown and IsBusy is cleared.
                if (signInResult.IsSuccess && signInResult.Data != null)
                {
                    AppState.Instance.AccessToken = signInResult.Data.Token;
                    AppState.Instance.AccessTokenExpiresAt = signInResult.Data.ExpiresAt;

                    // 프로젝트 정보 조회
                    ApiResponse<Models.Project.ProjectData> projectResult =
                        await _authFacade.GetProjectInfoAsync(signInResult.Data.Token);

                    // A failed project lookup ends the login with an error, though the token is
                    // already stored in AppState by then.
                    if (projectResult.IsSuccess && projectResult.Data != null)
                    {
                        AppState.Instance.ProjectId = projectResult.Data.ProjectId;
                        AppState.Instance.ProjectName = projectResult.Data.ProjectName;
                        
                        if (projectResult.Data.ApiKeyInfo != null)
                        {
                            // The key is stored only after NorvovexUtil.Decrypt; without
                            // ApiKeyInfo the current ProjectApiKey is left as it is.
                            AppState.Instance.ProjectApiKey = NorvovexUtil.Decrypt(projectResult.Data.ApiKeyInfo.ApiKey);
                        }

                        if (projectResult.Data.FeatureToggle != null)
                        {
                            // Two of the flags are also copied into the static AppConfig; when
                            // FeatureToggle is null, all three keep their current values.
                            AppState.Instance.FeatureToggle = projectResult.Data.FeatureToggle;
                            AppConfig.IsUnregisteredMembershipStampEnabled = projectResult.Data.FeatureToggle.UnregisteredMembershipStamp;
                            AppConfig.IsOptionManagementEnabled = projectResult.Data.FeatureToggle.OptionManagement;
                        }
                    }
                    else
                    {
                        // Falls back to a fixed text when the server sends no message.
                        ErrorMessage = projectResult.Message ?? "Failed to retrieve project information.";
                        return;
                    }

                    // 상점 정보 조회
                    var shopFacade = _serviceProvider.GetRequiredService<IShopFacade>();
                    ApiResponse<Models.Shop.GetShopResponse> shopResult =
                        await shopFacade.GetShopAsync(Email);

                    if (shopResult.IsSuccess && shopResult.Data != null)
                    {
                        AppState.Instance.ShopInfo = shopResult.Data;
                    }

                    // Initialize default notification sound if not exists
                    await InitializeDefaultNotificationSoundIfNeeded();

                    // 자동 로그인 저장
                    if (IsCheckedAutoLogin)
                    {
                        // Credentials are kept only with auto login on; otherwise they are blanked
                        // and the flag set to "N", so the next start skips auto login.
                        _settingFacade.SetValue("email", Email);
                        _settingFacade.SetValue("password", Password);
                        _settingFacade.SetValue("auto_login_yn", "Y");
                    }
                    else
                    {
                        _settingFacade.SetValue("email", string.Empty);
                        _settingFacade.SetValue("password", string.Empty);
                        _settingFacade.SetValue("auto_login_yn", "N");
                    }

                    // Reached only after the project lookup succeeded; the finally block still
                    // resets IsBusy after this return.
                    _navigationService?.Navigate("MainFrame", "Order.OrderPage");
                    return;
                }
                else
                {
                    ErrorMessage = signInResult.Message;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Writes a default only when no pickup sound is saved, so an existing choice survives each
        /// login; the default is file "alert-sound1", volume 1.0, repeated 3 times.
        /// </summary>
        private async Task InitializeDefaultNotificationSoundIfNeeded()
        {
            var existingSetting = await _settingFacade.LoadNotificationSoundAsync("pickup");
            if (existingSetting == null)
            {
                var defaultSetting = new NotificationSoundSetting
                {
                    FileName = "alert-sound1",
                    Volume = 1.0,
                    RepeatCount = 3
                };

                await _settingFacade.SaveNotificationSoundAsync("pickup", defaultSetting);
            }
        }
    }
}
