using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using PosAgent.Core.App;
using PosAgent.Core.Utils;
using PosAgent.Models.Auth;
using PosAgent.Services.Auth.Facade;
using PosAgent.Services.Shop.Facade;
using Xunit;

namespace PosAgent.Tests;

/// <summary>The login chain below LoginViewModel, through the services wired as App.ConfigureServices wires them.</summary>
public class LoginChainTests
{
    [Fact]
    public async Task SignInThenProjectThenShopGivesTokenProjectAndApiKey()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = AppServices.Build();
        var auth = provider.GetRequiredService<IAuthFacade>();

        var signIn = await auth.LoginAsync("S0001", "standin-pass");
        Assert.True(signIn.IsSuccess);
        // The token and project id must be in AppState before the shop facade is resolved, because
        // the shop service's factory reads them at resolve time.
        AppState.Instance.AccessToken = signIn.Data.Token;
        var project = await auth.GetProjectInfoAsync(signIn.Data.Token);
        Assert.True(project.IsSuccess);
        AppState.Instance.ProjectId = project.Data.ProjectId;
        var shop = await provider.GetRequiredService<IShopFacade>().GetShopAsync("S0001");

        Assert.NotEmpty(signIn.Data.Token);
        Assert.Equal("P0001", project.Data.ProjectId);
        Assert.Equal("standin-project-api-key", NorvovexUtil.Decrypt(project.Data.ApiKeyInfo!.ApiKey));
        Assert.True(shop.IsSuccess);
        Assert.Equal("S0001", shop.Data.ShopCode);
    }

    [Fact]
    public async Task WrongPasswordFailsWithTranslatedMessage()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = AppServices.Build();

        var signIn = await provider.GetRequiredService<IAuthFacade>().LoginAsync("S0001", "wrong");

        Assert.False(signIn.IsSuccess);
        Assert.Equal("UNAUTHORIZED", signIn.Code);
        Assert.Equal("Unauthorized user.", signIn.Message);
    }

    [Fact]
    public void ATokenWithAUtcExpiryAnHourAwayIsValidOnAClockAheadOfUtc()
    {
        string? zone = Environment.GetEnvironmentVariable("TZ");
        // Setting TZ and clearing the cached zone data makes TimeZoneInfo.Local become UTC+9 where
        // .NET reads TZ. Read as local time, an expiry one hour ahead in UTC would fall 8 hours in
        // the past.
        Environment.SetEnvironmentVariable("TZ", "Asia/Seoul");
        TimeZoneInfo.ClearCachedData();
        try
        {
            // The Z suffix marks the expiry as UTC.
            var signIn = JsonConvert.DeserializeObject<PostSignInResponse>($"{{\"token\":\"t\",\"expiresAt\":\"{DateTime.UtcNow.AddHours(1):yyyy-MM-ddTHH:mm:ssZ}\"}}")!;

            Assert.True(signIn.IsSucceed());
        }
        finally
        {
            // Restoring TZ (null removes it if it was unset) and clearing the cache again puts
            // later tests back on the original zone.
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }
}
