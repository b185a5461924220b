using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using PosAgent.ViewModels.Membership;

namespace PosAgent.UI.Views.Membership
{
    /// <summary>
    /// MembershipPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MembershipPage : Page
    {
        public MembershipPage()
        {
            InitializeComponent();

            // MembershipViewModel은 Transient지만 페이지가 Singleton이므로 페이지 수명 동안 한 인스턴스를 씀
            var viewModel = App.ServiceProvider.GetRequiredService<MembershipViewModel>();
            DataContext = viewModel;
            viewModel.SetToastMessage += info => ToastMessageControl.Show(info);
        }
    }
}
