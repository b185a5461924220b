using System;
using Microsoft.Extensions.DependencyInjection;
using PosAgent.UI.Views;
using PosAgent.ViewModels.Login;
using PosAgent.Services.Auth.API;
using PosAgent.Services.Auth.Facade;
using PosAgent.Services.Pos;
using System.Windows;
using PosAgent.Services.Socket.Facade;
using PosAgent.ViewModels.Order;
using PosAgent.ViewModels.Membership;
using PosAgent.Core.App;
using PosAgent.ViewModels.Product;
using PosAgent.Services.User.API;
using PosAgent.Services.User.Facade;
using PosAgent.Services.Shop.API;
using PosAgent.Services.Shop.Facade;
using PosAgent.Services.Coupon.API;
using PosAgent.Services.Coupon.Facade;
using PosAgent.Services.Stamp.API;
using PosAgent.Services.Stamp.Facade;
using PosAgent.Services.Point.API;
using PosAgent.Services.Point.Facade;
using PosAgent.Services.Item.API;
using PosAgent.Services.Item.Facade;
using PosAgent.Services.Order.API;
using PosAgent.Services.Order.Facade;
using PosAgent.Services.Pos.Facade;
using PosAgent.Services.Setting.Facade;
using PosAgent.Services.Pickup;
using PosAgent.Services.Pickup.Facade;
using PosAgent.Services.Machine.Facade;
using PosAgent.ViewModels.Setting;
using PosAgent.UI.Views.Login;
using PosAgent.UI.Views.Order;
using PosAgent.UI.Views.Membership;
using PosAgent.UI.Views.Product;
using PosAgent.UI.Views.Setting;
using PosAgent.UI.Services;
using System.Windows.Threading;
using PosAgent.Core.Utils;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Text;
using Newtonsoft.Json;

namespace PosAgent.UI
{
    public partial class App : Application
    {
        public static IServiceProvider ServiceProvider { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            RegisterGlobalExceptionHandlers();

            DisableNavigationShortcuts();

            InitializeEnvironment();

            // Only these first arguments may start the app; with no arguments or any other first
            // argument it shows a message and exits with code 0, before older copies are closed or
            // any window is built.
            System.Collections.Generic.List<string> whitelist = new System.Collections.Generic.List<string> { "--launched-by-launcher", "restart-logout" };
            if (e.Args.Length == 0 || !whitelist.Contains(e.Args[0]))
            {
                MessageBox.Show("이 프로그램은 직접 실행할 수 없습니다.");
                Environment.Exit(0);
            }

            // Runs after the argument check, so a direct launch that gets rejected never closes an
            // already running copy.
            TryKillOtherInstances("PosAgent.UI");

            var services = new ServiceCollection();
            ConfigureServices(services);
            ServiceProvider = services.BuildServiceProvider();

            var mainWindow = ServiceProvider.GetRequiredService<MainWindow>();
            this.MainWindow = mainWindow;
            MainWindow.Show();

            base.OnStartup(e);
            // Registers the legacy code-page encodings; it runs after the main window is shown, so
            // code reached during window construction cannot rely on them yet.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        private void RegisterGlobalExceptionHandlers()
        {
            // Marking the exception handled keeps the app running after a UI-thread error instead
            // of letting WPF end the process.
            DispatcherUnhandledException += (_, args) =>
            {
                ExceptionReporter.Report("Dispatcher", args.Exception);
                args.Handled = true;
            };

            // Marking the task exception observed stops it from being rethrown when the faulted
            // task is finalized.
            TaskScheduler.UnobservedTaskException += (_, args) =>
            {
                ExceptionReporter.Report("TaskScheduler", args.Exception);
                args.SetObserved();
            };

            // This handler only reports; the process still ends when IsTerminating is true.
            // ExceptionObject need not be an Exception, so a placeholder is reported in that case.
            AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            {
                var ex = args.ExceptionObject as Exception;
                ExceptionReporter.Report($"AppDomain(terminating={args.IsTerminating})", ex ?? new Exception("non-Exception 객체"));
            };
        }

        private void ConfigureServices(IServiceCollection services)
        {
            // Views
            // 새 페이지 추가시 등록 필요
            services.AddSingleton<MainWindow>();
            services.AddSingleton<LoginPage>();
            services.AddSingleton<OrderPage>();
            services.AddSingleton<OrderHistoryPage>();
            services.AddSingleton<MembershipPage>();
            services.AddSingleton<ProductPage>();
            services.AddSingleton<OptionPage>();
            services.AddSingleton<SettingPage>();

            // ViewModels
            // 화면 진입 시 ViewModel 인스턴스 획득해주는 구조
            // - Singleton은 최초 획득한 인스턴스 재사용
            // - ViewModel이 Singleton 이벤트 구독시 발행 객체 메모리 누수 발생
            // - 구독/해제 처리, Weak Delegate 처리 등 번거로운 처리가 요구됨
            // - 매우 권장도가 낮으나, global 상태를 정적 객체로 관리하는 상황에선 종종 필요
            // - 원칙적으로 아래 두 옵션에서 상황에 맞게 선택
            // 1. Singleton(권장X)
            // - ShellViewModel, 로그인ViewModel 등 App의 전역 상태 관리가 필요한 socket, DB커넥션 등 자원 관리 대상에 사용
            // - 최초 진입시 인스턴스 생성, 프로그램이 종료될때 인스턴스가 소멸됨
            // ex) AddSingleton<ShellViewModel>()
            // 2. Transient
            // - Order, Login 등 개별 페이지가 자신의 상태를 담당하고, 페이지 소멸시 Instance가 사라지길 기대하는 경우에 사용
            // - Frame구조의 Navgation을 통해 store된 페이지가 아니면 페이지 진입시 인스턴스 생성, 페이지를 벗어나면 인스턴스가 소멸됨
            // ex) AddTransient<OrderViewModel>()
            services.AddSingleton<LoginViewModel>();
            services.AddSingleton<OrderViewModel>();
            services.AddSingleton<OrderHistoryViewModel>();
            // Transient: every resolve builds a new instance, so page state is not kept between
            // visits.
            services.AddTransient<MembershipViewModel>();
            services.AddTransient<ProductViewModel>();
            services.AddTransient<OptionViewModel>();
            services.AddSingleton<SettingViewModel>();

            // Services
            // Service는 비즈니스 로직 담당 -> 호출자에게 반환, 상태 갖지 않음
            // ViewModel과 1:1로 Service 생성하지 않도록 주의
            // 모든 Service의 최초 실행시점을 App 최초 실행시점으로 보고 Service Registry에 등록
            // - 필요 상황에 맞게 Lazy loading 등으로 조정해야 할 수도 있음.
            // ex)
            // - 동일 목적의 APICall예시, HttpClient 인스턴스 관리
            services.AddSingleton<IAuthService>(_ => new AuthService());
            services.AddSingleton<IPosService>(_ => new PosService());
            // The factory reads ProjectId and AccessToken once, when the singleton is first
            // resolved; later changes to AppState do not reach that instance.
            services.AddSingleton<IUserService>(_ => new UserService(AppState.Instance.ProjectId, AppState.Instance.AccessToken));
            // Transient, so every resolve reads the current ProjectId and AccessToken from
            // AppState.
            services.AddTransient<IShopService>(_ => new ShopService(AppState.Instance.ProjectId, AppState.Instance.AccessToken));
            services.AddSingleton<ICouponService>(_ => new CouponService(AppState.Instance.ProjectId, AppState.Instance.AccessToken));
            services.AddSingleton<IStampService>(_ => new StampService(AppState.Instance.ProjectId, AppState.Instance.AccessToken));
            services.AddSingleton<IPointService>(_ => new PointService(AppState.Instance.ProjectId, AppState.Instance.AccessToken));
            services.AddSingleton<IItemService>(_ => new ItemService(AppState.Instance.ProjectId, AppState.Instance.AccessToken));
            services.AddSingleton<IOrderService>(_ => new OrderService(AppState.Instance.ProjectId, AppState.Instance.AccessToken));

            // Facades
            // Facade는 여러 fragmentized Service로 부터 필요 정보를 조립하여 사용 Case에 맞는 형태로 전달하는 역할
            // - 상태 갖지 않음
            // - 필요 상황에 맞게 Lazy loading 등으로 조정해야 할 수도 있음.
            services.AddSingleton<IAuthFacade, AuthFacade>();
            services.AddSingleton<IUserFacade, UserFacade>();
            services.AddSingleton<IOrderFacade, OrderFacade>();
            services.AddSingleton<ISocketFacade, SocketFacade>();
            services.AddSingleton<IPrintFacade, PrintFacade>();
            services.AddSingleton<ISettingFacade, SettingFacade>();
            services.AddSingleton<IItemFacade, ItemFacade>();
            // Transient, so that each resolve also gets a new IShopService built from the current
            // AppState values.
            services.AddTransient<IShopFacade, ShopFacade>();
            services.AddSingleton<IStampFacade, StampFacade>();
            services.AddSingleton<IPointFacade, PointFacade>();
            services.AddSingleton<ICouponFacade, CouponFacade>();
            // 픽업함·Machine: Singleton (연결 상태와 LastKnownVersion을 FirmwareAutoUpdater와 공유). HTTP/WS 클라이언트는 각 Facade 생성자가 만든다.
            services.AddSingleton<IPickupFacade, PickupFacade>();
            services.AddSingleton<IMachineFacade, MachineFacade>();
            services.AddSingleton<IFirmwareDownloader, FirmwareDownloader>();
            services.AddSingleton<IFirmwareAutoUpdater, FirmwareAutoUpdater>();
        }

        /// <summary>
        /// Closes every other process with the given name that runs the same executable path. It
        /// asks the main window to close and waits up to 3 s, then kills the process tree and waits
        /// up to 5 s. All failures are swallowed, so startup continues.
        /// </summary>
        private static void TryKillOtherInstances(string processNameWithoutExe)
        {
            try
            {
                var current = Process.GetCurrentProcess();
                foreach (var proc in Process.GetProcessesByName(processNameWithoutExe))
                {
                    if (proc.Id != current.Id)
                    {
                        bool sameExe = false;
                        try
                        {
                            var otherPath = proc.MainModule?.FileName;
                            var currentPath = current.MainModule?.FileName;
                            // Paths are compared case-insensitively; if either path is empty the
                            // process counts as a different executable and is left running.
                            sameExe = !string.IsNullOrEmpty(otherPath) && !string.IsNullOrEmpty(currentPath) &&
                                      string.Equals(otherPath, currentPath, StringComparison.OrdinalIgnoreCase);
                        }
                        catch { sameExe = true;  /* 관리자 권한 등으로 MainModule 접근 불가 시 이름으로만 판단 */ }

                        if (sameExe)
                        {
                            try
                            {
                                // CloseMainWindow returns false when there is no main window to
                                // signal, and then the kill follows at once without the 3 s wait.
                                if (!proc.CloseMainWindow() || !proc.WaitForExit(3000))
                                {
                                    proc.Kill(true);
                                    proc.WaitForExit(5000);
                                }
                            }
                            catch { }
                            finally { proc.Dispose(); }
                        }
                    }
                }
            }
            catch { /* ignore */ }
        }

        /// <summary>
        /// Registered as a class handler on Frame with handledEventsToo true, so it runs for every
        /// Frame even when a child has already handled the key.
        /// </summary>
        private void DisableNavigationShortcuts()
        {
            // 모든 Frame에 이벤트 핸들러 등록
            EventManager.RegisterClassHandler(typeof(System.Windows.Controls.Frame),
                UIElement.PreviewKeyDownEvent, new System.Windows.Input.KeyEventHandler(OnFramePreviewKeyDown), true);
        }

        private void OnFramePreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Alt+Left 차단
            if (e.Key == System.Windows.Input.Key.Left &&
                (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Alt) == System.Windows.Input.ModifierKeys.Alt)
            {
                e.Handled = true;
                return;
            }

            // Alt+Right 차단
            if (e.Key == System.Windows.Input.Key.Right &&
                (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Alt) == System.Windows.Input.ModifierKeys.Alt)
            {
                e.Handled = true;
                return;
            }

            // Backspace 차단 (TextBox나 PasswordBox가 아닌 경우만)
            if (e.Key == System.Windows.Input.Key.Back &&
                !(e.OriginalSource is System.Windows.Controls.TextBox) &&
                !(e.OriginalSource is System.Windows.Controls.PasswordBox))
            {
                e.Handled = true;
                return;
            }
        }

        private void InitializeEnvironment()
        {
            // The match is case-insensitive. Any stored value other than Staging or Dev falls back
            // to Production, the same as when no value is stored.
            if (RegistryUtil.TryGetValue("environment", out string env))
            {
                if (env.Equals("Staging", StringComparison.OrdinalIgnoreCase))
                {
                    AppConfig.CurrentEnvironment = AppEnvironment.Staging;
                    return;
                }

                if (env.Equals("Dev", StringComparison.OrdinalIgnoreCase))
                {
                    AppConfig.CurrentEnvironment = AppEnvironment.Dev;
                    return;
                }

                AppConfig.CurrentEnvironment = AppEnvironment.Live;
            }
            else
            {
                // 기본값: Production
                // (미설정인 경우)
                AppConfig.CurrentEnvironment = AppEnvironment.Live;
            }
        }
    }
}
