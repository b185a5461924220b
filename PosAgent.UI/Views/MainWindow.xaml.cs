/*
 * Hosts the main navigation frame, centers the window, blocks journal back/forward moves and opens
 * at login. When the window comes back from minimized, it swaps the floating window out and
 * reloads orders if the order page is showing.
 */
using PosAgent.ViewModels;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using PosAgent.UI.Services;
using Microsoft.Extensions.DependencyInjection;
using PosAgent.ViewModels.Order;
using PosAgent.UI.Views.Order;
using NavigationService = PosAgent.UI.Services.NavigationService;

namespace PosAgent.UI.Views
{
    public partial class MainWindow : Window
    {
        private readonly MainViewModel _viewModel;
        private WindowState _previousWindowState;

        public MainWindow()
        {
            InitializeComponent();

            // 화면 중앙에 위치시키기
            var dpi = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformToDevice ?? Matrix.Identity;
            double dpiX = dpi.M11;
            double dpiY = dpi.M22;

            double screenWidth = SystemParameters.PrimaryScreenWidth / dpiX;
            double screenHeight = SystemParameters.PrimaryScreenHeight / dpiY;

            // Centering arithmetic, e.g. screenWidth 1280 and Width 800 give Left (1280 - 800) / 2
            // = 240.
            this.Left = (screenWidth - this.Width) / 2;
            this.Top = (screenHeight - this.Height) / 2;

            // Frame 등록
            NavigationService.Instance.RegisterFrame("MainFrame", MainFrame);

            // ViewModel 생성 및 DataContext 설정
            _viewModel = new MainViewModel(NavigationService.Instance);
            DataContext = _viewModel;

            // 뒤로/앞으로 이동 차단
            MainFrame.Navigating += (s, e) =>
            {
                // Cancelling history moves means pages change only through the view model's own
                // navigation calls.
                if (e.NavigationMode == NavigationMode.Back || e.NavigationMode == NavigationMode.Forward)
                {
                    e.Cancel = true;
                }
            };

            // 로그인 페이지로 초기 네비게이션
            _viewModel.NavigateToLogin();

            //최소화 -> 복구시 화면 갱신
            StateChanged += MainWindow_StateChanged;
        }

        private void MainWindow_StateChanged(object? sender, System.EventArgs e)
        {
            // True only on a Minimized-to-other transition; the field starts at Normal, so the
            // first state change never counts as a restore.
            bool restored = _previousWindowState == WindowState.Minimized && WindowState != WindowState.Minimized;
            _previousWindowState = WindowState;

            // 최소화 중에는 플로팅 윈도우가 메인 창을 대신함
            if (WindowState == WindowState.Minimized)
                Common.FloatingWindow.Instance.Show();

            // Minimizing and non-restore changes stop here, leaving the floating window visible.
            if (!restored) 
                return;

            Common.FloatingWindow.Instance.Hide();
            Common.FloatingWindow.Instance.HideNewOrderBadge();

            //현재 프레임의 콘텐츠가 OrderPage가 아닌 경우 스킵
            if (MainFrame.Content is not OrderPage)
                return;

            // OrderViewModel is a singleton in App, so this reaches the shared instance and reruns
            // its order view with an empty argument.
            var vm = App.ServiceProvider.GetRequiredService<OrderViewModel>();
            vm.ViewOrderCommand.Execute(string.Empty);
        }
    }
}
