using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using PosAgent.Core.App;
using PosAgent.Core.Utils;
using PosAgent.Models.Shop;
using PosAgent.Services.Auth.API;
using PosAgent.Services.Auth.Facade;
using PosAgent.Services.Coupon.API;
using PosAgent.Services.Coupon.Facade;
using PosAgent.Services.Item.API;
using PosAgent.Services.Item.Facade;
using PosAgent.Services.Machine.Facade;
using PosAgent.Services.Order.API;
using PosAgent.Services.Order.Facade;
using PosAgent.Services.Pickup;
using PosAgent.Services.Pickup.Facade;
using PosAgent.Services.Point.API;
using PosAgent.Services.Point.Facade;
using PosAgent.Services.Pos;
using PosAgent.Services.Pos.Facade;
using PosAgent.Services.Setting.Facade;
using PosAgent.Services.Shop.API;
using PosAgent.Services.Shop.Facade;
using PosAgent.Services.Socket.Facade;
using PosAgent.Services.Stamp.API;
using PosAgent.Services.Stamp.Facade;
using PosAgent.Services.User.API;
using PosAgent.Services.User.Facade;
using PosAgent.ViewModels.Login;
using PosAgent.ViewModels.Membership;
using PosAgent.ViewModels.Order;
using PosAgent.ViewModels.Product;
using Xunit;

namespace PosAgent.Tests;

/// <summary>
/// The view models, services and facades wired as App.ConfigureServices wires them (the pages left
/// out, since WPF does not run here), and a login through LoginViewModel against the stand-in.
/// </summary>
public static class AppServices
{
    public static ServiceProvider Build()
    {
        var services = new ServiceCollection();
        services.AddSingleton<LoginViewModel>();
        services.AddSingleton<OrderViewModel>();
        services.AddTransient<MembershipViewModel>();
        services.AddTransient<ProductViewModel>();
        services.AddTransient<OptionViewModel>();

        services.AddSingleton<IAuthService>(_ => new AuthService());
        services.AddSingleton<IPosService>(_ => new PosService());
        services.AddSingleton<IUserService>(_ => new UserService(AppState.Instance.ProjectId, AppState.Instance.AccessToken));
        services.AddTransient<IShopService>(_ => new ShopService(AppState.Instance.ProjectId, AppState.Instance.AccessToken));
        services.AddSingleton<ICouponService>(_ => new CouponService(AppState.Instance.ProjectId, AppState.Instance.AccessToken));
        services.AddSingleton<IStampService>(_ => new StampService(AppState.Instance.ProjectId, AppState.Instance.AccessToken));
        services.AddSingleton<IPointService>(_ => new PointService(AppState.Instance.ProjectId, AppState.Instance.AccessToken));
        services.AddSingleton<IItemService>(_ => new ItemService(AppState.Instance.ProjectId, AppState.Instance.AccessToken));
        services.AddSingleton<IOrderService>(_ => new OrderService(AppState.Instance.ProjectId, AppState.Instance.AccessToken));

        services.AddSingleton<IAuthFacade, AuthFacade>();
        services.AddSingleton<IUserFacade, UserFacade>();
        services.AddSingleton<IOrderFacade, OrderFacade>();
        services.AddSingleton<ISocketFacade, SocketFacade>();
        services.AddSingleton<IPrintFacade, PrintFacade>();
        services.AddSingleton<ISettingFacade, SettingFacade>();
        services.AddSingleton<IItemFacade, ItemFacade>();
        services.AddTransient<IShopFacade, ShopFacade>();
        services.AddSingleton<IStampFacade, StampFacade>();
        services.AddSingleton<IPointFacade, PointFacade>();
        services.AddSingleton<ICouponFacade, CouponFacade>();
        services.AddSingleton<IPickupFacade, PickupFacade>();
        services.AddSingleton<IMachineFacade, MachineFacade>();
        services.AddSingleton<IFirmwareDownloader, FirmwareDownloader>();
        services.AddSingleton<IFirmwareAutoUpdater, FirmwareAutoUpdater>();
        return services.BuildServiceProvider();
    }

    /// <summary>Signs in as the seed's shop S0001 through LoginViewModel, as the login page does.</summary>
    public static async Task<ServiceProvider> LoginAsync()
    {
        RegistryUtil.SetValue("auto_login_yn", "N");
        AppState.Instance.ShopInfo = new GetShopResponse();
        var provider = Build();
        var login = provider.GetRequiredService<LoginViewModel>();
        login.Email = "S0001";
        login.Password = "standin-pass";
        login.LoginCommand.Execute(null);
        Assert.True(await Until(() => AppState.Instance.ShopInfo.ShopCode == "S0001" && !login.IsBusy), "login did not finish");
        return provider;
    }

    /// <summary>Polls the condition every 20 ms; false when it still fails after the timeout.</summary>
    public static async Task<bool> Until(Func<bool> condition, int timeoutMs = 5000)
    {
        var end = DateTime.Now.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.Now > end) return false;
            await Task.Delay(20);
        }
        return true;
    }

    /// <summary>
    /// Runs an async test body on one thread that also runs everything posted back to it, standing
    /// in for the WPF dispatcher: the view models' continuations and socket events run one at a time
    /// there, as on the UI thread.
    /// </summary>
    public static void OnUiThread(Func<Task> body)
    {
        var loop = new UiLoop();
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(loop);
        try
        {
            var task = body();
            task.ContinueWith(_ => { lock (loop.Queue) loop.Queue.CompleteAdding(); }, TaskScheduler.Default);
            foreach (var (callback, state) in loop.Queue.GetConsumingEnumerable()) callback(state);
            task.GetAwaiter().GetResult();
        }
        finally { SynchronizationContext.SetSynchronizationContext(previous); }
    }

    private sealed class UiLoop : SynchronizationContext
    {
        public readonly BlockingCollection<(SendOrPostCallback, object?)> Queue = new();

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Once the body has ended, late posts (a closed screen's last events) go to the thread pool.</summary>
        public override void Post(SendOrPostCallback d, object? state)
        {
            lock (Queue)
                if (!Queue.IsAddingCompleted)
                {
                    Queue.Add((d, state));
                    return;
                }
            ThreadPool.QueueUserWorkItem(_ => d(state));
        }
    }
}
