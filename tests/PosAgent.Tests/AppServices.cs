/*
 * Builds a container with the app's view models, services and facades for tests, and gives the
 * helpers the tests share. LogInAsync resets the session and drives the login view model. Until
 * polls a condition for up to five seconds. OnUiThread runs an async body on one thread that also
 * drains every continuation posted back to it.
 */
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
using PosAgent.ViewModels.Setting;
using Xunit;

namespace PosAgent.Tests;

/// <summary>
/// The view models, services and facades the screens use, registered as App.ConfigureServices
/// registers them (pages left out), and the log-in LoginPage starts.
/// </summary>
internal static class AppServices
{
    public static ServiceProvider Build()
    {
        var services = new ServiceCollection();
        services.AddSingleton<LoginViewModel>();
        services.AddSingleton<OrderViewModel>();
        services.AddSingleton<OrderHistoryViewModel>();
        // Membership, product and option view models are transient, so each GetRequiredService
        // gives a fresh instance with no earlier search in it; the other view models are shared
        // for the container's life.
        services.AddTransient<MembershipViewModel>();
        services.AddTransient<ProductViewModel>();
        services.AddTransient<OptionViewModel>();
        services.AddSingleton<SettingViewModel>();
        services.AddSingleton<IAuthService>(_ => new AuthService());
        services.AddSingleton<IPosService>(_ => new PosService());
        // These factories read AppState.Instance's project id and token only when the service is
        // resolved. A singleton keeps what it got the first time, while the transient shop service
        // reads them again at each resolve.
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

    /// <summary>Clears the session, then runs LoginCommand with the stand-in's seed account.</summary>
    public static async Task<LoginViewModel> LogInAsync(ServiceProvider provider, string password = "standin-pass")
    {
        // The stored auto-login flag is set to N and the token, project id and shop info are
        // emptied before the view model is resolved. This matters when this call is the first to
        // create the view model, because creating it with the flag Y starts a login on its own.
        RegistryUtil.SetValue("auto_login_yn", "N");
        (AppState.Instance.AccessToken, AppState.Instance.ProjectId, AppState.Instance.ShopInfo) = ("", "", new GetShopResponse());
        var login = provider.GetRequiredService<LoginViewModel>();
        (login.Email, login.Password) = ("S0001", password);
        login.LoginCommand.Execute(null);
        // Until returns as soon as IsBusy reads false, so this relies on the command having set
        // IsBusy before Execute returns.
        await Until(() => !login.IsBusy);
        return login;
    }

    /// <summary>Polls for up to 5 s; a read that races the view model's own refill counts as not yet.</summary>
    public static async Task Until(Func<bool> done)
    {
        // An exception thrown by the condition counts as false, so a list that is being refilled
        // while it is read just means another try 50 ms later.
        bool Done() { try { return done(); } catch (Exception) { return false; } }
        // At most 100 checks 50 ms apart, about 5 s. The check after the loop supplies the
        // assertion's value, so a condition met during the last wait still passes.
        for (int i = 0; i < 100 && !Done(); i++) await Task.Delay(50);
        Assert.True(Done());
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
        // While this context is current, awaits inside body that capture it post their
        // continuations to loop.Queue instead of the thread pool.
        SynchronizationContext.SetSynchronizationContext(loop);
        try
        {
            var task = body();
            // When the body's task ends, whether it succeeded or failed, adding is completed under
            // the same lock Post takes. No post can fall between Post's check and the close, and
            // the drain loop below then ends.
            task.ContinueWith(_ => { lock (loop.Queue) loop.Queue.CompleteAdding(); }, TaskScheduler.Default);
            // The calling thread runs the queued callbacks in order, one at a time, until adding
            // is completed and the queue is empty.
            foreach (var (callback, state) in loop.Queue.GetConsumingEnumerable()) callback(state);
            // Rethrows the body's exception, if any, on the test thread once all queued work has
            // run.
            task.GetAwaiter().GetResult();
        }
        finally { SynchronizationContext.SetSynchronizationContext(previous); }
    }

    private sealed class UiLoop : SynchronizationContext
    {
        public readonly BlockingCollection<(SendOrPostCallback, object?)> Queue = new();

        /// <summary>
        /// Returning this instead of a copy keeps every captured context pointing at the same
        /// queue.
        /// </summary>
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
            // BlockingCollection.Add throws after CompleteAdding, so a late callback goes to the
            // pool instead of being lost or throwing.
            ThreadPool.QueueUserWorkItem(_ => d(state));
        }
    }
}
