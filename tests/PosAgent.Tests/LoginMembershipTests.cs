using Microsoft.Extensions.DependencyInjection;
using PosAgent.Core.App;
using PosAgent.Core.Utils;
using PosAgent.Services.Setting.Facade;
using PosAgent.ViewModels.Login;
using PosAgent.ViewModels.Membership;
using Xunit;
using static PosAgent.Tests.AppServices;

namespace PosAgent.Tests;

/// <summary>Log-in and the membership screen's jobs, through their view models against the stand-in.</summary>
public class LoginMembershipTests
{
    [Fact]
    public async Task LoginCommandOpensTheSessionKeepsAutoLoginAndTheProjectToggles()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = Build();
        (AppConfig.IsUnregisteredMembershipStampEnabled, AppConfig.IsOptionManagementEnabled) = (false, false);
        // Emptying the stored pickup sound means alert-sound1 must come from that empty setting,
        // not from a value left by the settings test, which stores alert-sound3.
        RegistryUtil.SetValue("notification_sound_pickup_json", "");
        // The view model is a singleton, so LogInAsync works on this same instance with auto-login
        // checked; the login is then expected to store Y and the email.
        provider.GetRequiredService<LoginViewModel>().IsCheckedAutoLogin = true;

        await LogInAsync(provider);

        Assert.Equal("P0001", AppState.Instance.ProjectId);
        Assert.Equal("S0001", AppState.Instance.ShopInfo.ShopCode);
        Assert.True(AppConfig.IsUnregisteredMembershipStampEnabled);
        Assert.True(AppConfig.IsOptionManagementEnabled);
        var settings = provider.GetRequiredService<ISettingFacade>();
        Assert.Equal(("Y", "S0001"), (settings.GetValue("auto_login_yn"), settings.GetValue("email")));
        Assert.Equal("alert-sound1", (await settings.LoadNotificationSoundAsync("pickup")).FileName);
    }

    [Fact]
    public async Task StoredAutoLoginLogsInWhenTheScreenOpens()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = Build();
        (AppState.Instance.AccessToken, AppState.Instance.ProjectId) = ("", "");
        RegistryUtil.SetValue("email", "S0001");
        RegistryUtil.SetValue("password", "standin-pass");
        RegistryUtil.SetValue("auto_login_yn", "Y");

        // Resolving the view model is the only trigger here: with auto_login_yn Y and stored
        // credentials, creating it is expected to start the login.
        var login = provider.GetRequiredService<LoginViewModel>();

        // Waiting on the project id as well as IsBusy makes the poll wait for the login's result,
        // not only for an idle flag.
        await Until(() => !login.IsBusy && AppState.Instance.ProjectId == "P0001");
        Assert.True(login.IsCheckedAutoLogin);
        Assert.NotEmpty(AppState.Instance.AccessToken);
    }

    [Fact]
    public async Task WrongPasswordShowsTheMessage()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = Build();

        var login = await LogInAsync(provider, "wrong");

        Assert.Equal("Unauthorized user.", login.ErrorMessage);
        // LogInAsync emptied the token first, so an empty token shows the failed login set none.
        Assert.Empty(AppState.Instance.AccessToken);
    }

    /// <summary>
    /// Sets the number, runs the search and waits until a profile is shown and the search box is
    /// empty; the test takes that as the search having finished.
    /// </summary>
    private static async Task<MembershipViewModel> LookUp(ServiceProvider provider, string searchNo)
    {
        var vm = provider.GetRequiredService<MembershipViewModel>();
        vm.PhoneNo = searchNo;
        vm.SearchPhoneNoCommand.Execute(null);
        await Until(() => vm.UserProfile != null && vm.PhoneNo == "");
        return vm;
    }

    [Fact]
    public async Task MemberIsFoundByPhoneAndByBarcode()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = Build();
        await LogInAsync(provider);

        var byPhone = await LookUp(provider, "01012345678");
        // Each LookUp resolves a new transient MembershipViewModel, so the barcode search does not
        // overwrite the phone result.
        var byBarcode = await LookUp(provider, "9000000000028");

        Assert.Equal("Hanako", byPhone.UserProfile!.Nickname);
        Assert.Equal("Stamps: 3", byPhone.StampCountText);
        Assert.Equal(new[] { "R1" }, byPhone.StampHistoryList.Select(h => h.Id));
        Assert.Equal(2, byPhone.CouponHistoryList.Count);
        Assert.Equal("Taro", byBarcode.UserProfile!.Nickname);
    }

    [Fact]
    public async Task StampsEarnedByHandAddToTheMember()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = Build();
        await LogInAsync(provider);
        var vm = await LookUp(provider, "01012345678");

        // The count is passed as a string: the 3 seeded stamps plus 2 give the expected 5, with
        // one more history row.
        vm.ConfirmPopupStampManualCommand.Execute("2");

        await Until(() => vm.StampCountText == "Stamps: 5" && vm.StampHistoryList.Count == 2);
    }

    [Fact]
    public async Task UnknownMobileGetsStampsAsANewCustomerWhenTheProjectAllowsIt()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = Build();
        await LogInAsync(provider);
        var vm = provider.GetRequiredService<MembershipViewModel>();
        vm.PhoneNo = "01055556666";
        vm.SearchPhoneNoCommand.Execute(null);
        // An unknown number gives no profile, so this waits on IsNewCustomer instead of using
        // LookUp.
        await Until(() => vm.IsNewCustomer);

        vm.ConfirmPopupStampManualCommand.Execute("1");

        await Until(() => !vm.IsNewCustomer && vm.StampCountText == "Stamps: 1");
    }

    [Fact]
    public async Task CancellingAnEarningTakesItsStampsBack()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = Build();
        await LogInAsync(provider);
        var vm = await LookUp(provider, "01012345678");

        // R1 is the member's only earning and accounts for all 3 stamps, so cancelling it should
        // bring the count to 0 and mark that row CANCELED.
        vm.OpenPopupStampCancelCommand.Execute(vm.StampHistoryList.Single(h => h.Id == "R1"));
        vm.ConfirmPopupStampCancelCommand.Execute(null);

        await Until(() => vm.StampCountText == "Stamps: 0" && vm.StampHistoryList.Single().Status == "CANCELED");
    }

    [Fact]
    public async Task CouponIsUsedThenItsUseCancelled()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = Build();
        await LogInAsync(provider);
        var vm = await LookUp(provider, "01012345678");
        // Reads the coupon from the current list at each call, so the poll sees a refilled list.
        string Status() => vm.CouponHistoryList.Single(h => h.Id == "CPN0001").Status;

        vm.OpenPopupCouponCommand.Execute(vm.CouponHistoryList.Single(h => h.Id == "CPN0001"));
        vm.ConfirmPopupCouponCommand.Execute(null);
        await Until(() => Status() == "USED");
        // The same open-and-confirm pair on a USED coupon is expected to cancel its use and return
        // it to ISSUED.
        vm.OpenPopupCouponCommand.Execute(vm.CouponHistoryList.Single(h => h.Id == "CPN0001"));
        vm.ConfirmPopupCouponCommand.Execute(null);

        await Until(() => Status() == "ISSUED");
    }
}
