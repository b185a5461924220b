using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using PosAgent.ViewModels.Login;

namespace PosAgent.UI.Views.Login
{
    /// <summary>
    /// LoginPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginPage : Page
    {
        public LoginPage()
        {
            InitializeComponent();

            // 자동 로그인은 ViewModel 생성자에서 시작되므로, 로그인 응답 전에 바로 네비게이션 연결
            var viewModel = App.ServiceProvider.GetRequiredService<LoginViewModel>();
            viewModel.InitializeNavigation(PosAgent.UI.Services.NavigationService.Instance);
            DataContext = viewModel;

            // PasswordBox는 바인딩이 안 되므로 코드에서 주고받음 (자동 로그인 시 저장된 비밀번호 표시)
            PasswordBox.Password = viewModel.Password;
            PasswordBox.PasswordChanged += (_, _) => viewModel.Password = PasswordBox.Password;
        }
    }
}
