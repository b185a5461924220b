/*
 * Drives the order screen's view model from start to end. Each test builds the app's services,
 * logs in and opens the screen, so the notification socket connects, and the locker too when
 * asked. The test then acts as the customer over HTTP to StandInServer and as the user through the
 * view model's commands. It checks results by reading the order back through IOrderFacade or the
 * locker's active list. The helpers and the view model share the OrderListViewModel instance: a
 * card is chosen by picking a tab, then setting List.SelectedOrder. Each test body runs through
 * AppServices.OnUiThread, and every test finishes with CloseAsync.
 */
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using PosAgent.Core.Utils;
using PosAgent.Models.Order;
using PosAgent.Models.Setting;
using PosAgent.Models.Socket;
using PosAgent.Services.Order.Facade;
using PosAgent.Services.Pickup.Facade;
using PosAgent.Services.Setting.Facade;
using PosAgent.Services.Shop.Facade;
using PosAgent.Services.Socket.Facade;
using PosAgent.Stubs;
using PosAgent.ViewModels.Order;
using Xunit;

namespace PosAgent.Tests;

/// <summary>The order screen's jobs through OrderViewModel on the real facades, against the stand-ins.</summary>
public class OrderViewModelTests
{
    /// <summary>
    /// Taken once for the whole class. The view model is expected to follow this same instance:
    /// SelectAsync sets its SelectedOrder and then waits for the view model's detail to match.
    /// Cards are always found by OrderId, so orders left in the list by earlier tests do not
    /// disturb a test.
    /// </summary>
    private static readonly OrderListViewModel List = OrderListViewModel.Instance();

    /// <summary>Logs in and opens the order screen (InitializeView); waits for the socket, and for the locker when it is on.</summary>
    private static async Task<(ServiceProvider App, OrderViewModel Vm)> OpenAsync(StandInServer server, bool locker = false)
    {
        var app = AppServices.Build();
        await AppServices.LogInAsync(app);
        // Stored before the screen opens, on the same port as StandInServer. With locker false the
        // setting is still saved, only disabled, so the wait at the end of this method passes at
        // once.
        await app.GetRequiredService<ISettingFacade>().SavePickupSettingAsync(new PickupSetting { Enabled = locker, Host = "127.0.0.1", Port = new Uri(server.Url).Port, HealthCheckSeconds = 1 });
        var connected = new TaskCompletionSource();
        // Subscribed before InitializeView so a Connected status raised while the screen opens is
        // not missed. TrySetResult is used because the status may be reported again later.
        app.GetRequiredService<ISocketFacade>().OnConnectionStatusChanged += (status, _) => { if (status == ConnectionStatus.Connected) connected.TrySetResult(); };
        var vm = app.GetRequiredService<OrderViewModel>();
        vm.InitializeView();
        // A socket that does not connect within 5 s ends the test with a TimeoutException instead
        // of hanging.
        await connected.Task.WaitAsync(TimeSpan.FromSeconds(5));
        await AppServices.Until(() => !locker || app.GetRequiredService<IPickupFacade>().IsConnected);
        return (app, vm);
    }

    /// <summary>The customer places an order of two I1 at the stand-in; gives its number.</summary>
    private static async Task<string> PlaceOrderAsync(StandInServer server)
    {
        using var http = new HttpClient();
        // Two units of I1 in shop S0001. The answer's data.orderNo is the number later matched
        // against a card's OrderId and a detail's OrderNo.
        var body = new StringContent("""{"shopCode":"S0001","items":[{"shopItemId":"I1","qty":2}]}""", Encoding.UTF8, "application/json");
        var answer = JObject.Parse(await (await http.PostAsync(server.Url + "/customer/orders", body)).Content.ReadAsStringAsync());
        return (string)answer["data"]!["orderNo"]!;
    }

    /// <summary>Picks the tab and the order's card as the user does, and waits for its detail.</summary>
    private static async Task SelectAsync(OrderViewModel vm, string orderNo, int tab)
    {
        // The tab is picked first. The card is then awaited in List.Orders before it is selected,
        // because First would throw if the card were not listed yet.
        vm.TabChangedCommand.Execute(vm.Tabs[tab]);
        await AppServices.Until(() => List.Orders.Any(o => o.OrderId == orderNo));
        List.SelectedOrder = List.Orders.First(o => o.OrderId == orderNo);
        // The detail loads after the selection. Waiting on OrderNo, rather than on a non-null
        // detail, keeps a detail left over from an earlier selection from passing.
        await AppServices.Until(() => vm.SelectedOrderDetail?.OrderNo == orderNo);
    }

    /// <summary>
    /// Reads the order through the facade, apart from what the screen shows. Data! assumes the call
    /// succeeded.
    /// </summary>
    private static async Task<OrderDetailResponse> DetailAsync(ServiceProvider app, string orderNo) =>
        (await app.GetRequiredService<IOrderFacade>().GetOrderDetailAsync(orderNo)).Data!;

    /// <summary>Polls an answer from the stand-in for up to 5 s.</summary>
    private static async Task<bool> Eventually(Func<Task<bool>> done)
    {
        // 250 tries with 20 ms between them, about 5 s in all. The delay sits in the loop's step,
        // so the first check runs at once.
        for (int i = 0; i < 250; i++, await Task.Delay(20))
            if (await done()) return true;
        // Gives false instead of throwing, which is why callers wrap it in Assert.True.
        return false;
    }

    private static Task<bool> StatusBecomes(ServiceProvider app, string orderNo, string status) =>
        Eventually(async () => (await DetailAsync(app, orderNo)).OrderStatus == status);

    /// <summary>Whether the locker holds the order (by its 4-digit number) as registered or ready.</summary>
    private static Task<bool> AtLocker(StandInServer server, string simpleId, bool held = true) => Eventually(async () =>
    {
        using var http = new HttpClient();
        // The comparison runs against held, so with held false the poll succeeds once no active
        // order carries that number.
        return JArray.Parse(await http.GetStringAsync(server.Url + "/pickup/orders/active")).Any(o => (string?)o["orderNo"] == simpleId) == held;
    });

    /// <summary>The locker's user at the stand-in: scans the order in, or takes it out.</summary>
    private static async Task AtLockerUser(StandInServer server, string simpleId, string action)
    {
        // The action is the last path segment, "scanned" or "taken" in these tests.
        // EnsureSuccessStatusCode throws if the server refuses it.
        using var http = new HttpClient();
        (await http.PostAsync($"{server.Url}/standin/pickup/orders/{simpleId}/{action}", null)).EnsureSuccessStatusCode();
    }

    /// <summary>Exits as the app does: disconnects the socket, locker and machine before OnCloseApp.</summary>
    private static async Task CloseAsync(ServiceProvider app, OrderViewModel vm)
    {
        bool closed = false;
        // Subscribed before the command runs, since OnCloseApp may be raised inside Execute.
        vm.OnCloseApp += () => closed = true;
        vm.CloseAppCommand.Execute(null);
        await AppServices.Until(() => closed);
        // The provider is disposed only after OnCloseApp, so the disconnects the command starts
        // finish while the services are still alive.
        await app.DisposeAsync();
    }

    [Fact]
    public void CustomerOrderReachesTheListThroughTheSocketWithTheAlert() => AppServices.OnUiThread(async () =>
    {
        await using var server = await StandInServer.StartAsync();
        var (app, vm) = await OpenAsync(server);
        NotificationSoundSetting? sound = null;
        bool refreshed = false;
        // Both handlers are attached before the order is placed, so neither event can be missed.
        vm.PlayNotificationSoundRequested += s => sound = s;
        vm.OnOrderRefreshed += () => refreshed = true;

        var orderNo = await PlaceOrderAsync(server);

        // Waits for the card and the sound together, since they arrive separately.
        await AppServices.Until(() => List.Orders.Any(o => o.OrderId == orderNo) && sound != null);
        Assert.True(refreshed);
        // The sound requested must be the one stored under "pickup".
        Assert.Equal((await app.GetRequiredService<ISettingFacade>().LoadNotificationSoundAsync("pickup")).FileName, sound!.FileName);
        var card = List.Orders.First(o => o.OrderId == orderNo);
        // The card texts expected for a freshly placed customer order.
        Assert.Equal("주문 접수 필요", card.TimeDescription);
        Assert.Equal("앱오더", card.OrderWhere);
        await CloseAsync(app, vm);
    });

    [Fact]
    public void AcceptPrintsTheKitchenTicketReachesUPCloudAndRegistersAtTheLocker() => AppServices.OnUiThread(async () =>
    {
        await using var server = await StandInServer.StartAsync();
        // Printer port 45 matches the port Printed listens on below. Auto print is on with one
        // copy. All of this is stored before the screen opens.
        RegistryUtil.SetValue("setting_printer_json", "[{\"portNum\":45,\"portSpeed\":7}]");
        RegistryUtil.SetValue("order_sheet_auto_print_yn", "Y");
        RegistryUtil.SetValue("order_sheet_print_count", "1장");
        var (app, vm) = await OpenAsync(server, locker: true);
        var orderNo = await PlaceOrderAsync(server);
        await SelectAsync(vm, orderNo, 0);
        // Captured so the accept can be posted back to this loop from the worker thread that runs
        // Printed.
        var ui = SynchronizationContext.Current!;

        // The printer waits on a worker thread while the accept runs here, on the UI loop.
        string printed = await Task.Run(() => PrintTests.Printed(45, () => ui.Post(_ => vm.AcceptOrderCommand.Execute("15분"), null)));

        var detail = await DetailAsync(app, orderNo);
        // The "15분" argument becomes ReadyTime 15, and the order moves to PREPARING.
        Assert.Equal(("PREPARING", 15), (detail.OrderStatus, detail.ReadyTime));
        // The ticket header and the order's ViewOrderWhereNo must both appear in the bytes sent to
        // the printer.
        Assert.Contains("注文書", printed);
        Assert.Contains(detail.ViewOrderWhereNo, printed);
        // The list is locked while read, since entries can be added while the test checks it.
        await AppServices.Until(() => { lock (UPCloudStandIn.Received) return UPCloudStandIn.Received.Any(o => o.OrderKey == orderNo); });
        // The same accept also registered the order at the locker, under its ViewSimpleId.
        Assert.True(await AtLocker(server, detail.ViewSimpleId));
        await CloseAsync(app, vm);
    });

    [Fact]
    public void ClearingTheSelectionClearsTheDetailAndTheNextCardShowsItsOwn() => AppServices.OnUiThread(async () =>
    {
        await using var server = await StandInServer.StartAsync();
        var (app, vm) = await OpenAsync(server);
        var first = await PlaceOrderAsync(server);
        var second = await PlaceOrderAsync(server);
        await SelectAsync(vm, first, 0);

        // Clearing takes effect at once: the detail must already be null, with no wait.
        List.SelectedOrder = null;
        Assert.Null(vm.SelectedOrderDetail);
        // The next card must then show its own detail, which SelectAsync checks by OrderNo.
        await SelectAsync(vm, second, 0);
        await CloseAsync(app, vm);
    });

    [Fact]
    public void AcceptMinutesStartFromTheStoredSettingOnEachSelection() => AppServices.OnUiThread(async () =>
    {
        await using var server = await StandInServer.StartAsync();
        // Stored in the form the settings page writes, with the unit suffix.
        RegistryUtil.SetValue("auto_order_pickup_minute", "15분");
        var (app, vm) = await OpenAsync(server);
        var first = await PlaceOrderAsync(server);
        var second = await PlaceOrderAsync(server);
        await SelectAsync(vm, first, 0);
        Assert.Equal("15분", vm.PickupRequestMinute);

        // −/+ change it for this order, and a refresh of the list keeps that.
        vm.PickupRequestMinute = "20분";
        // Refreshes the list. The refresh is taken as finished once CanExecute is true again, and
        // the 20분 chosen for this order must survive it.
        vm.CheckOrderCommand.Execute(null);
        await AppServices.Until(() => vm.CheckOrderCommand.CanExecute(null));
        Assert.Equal("20분", vm.PickupRequestMinute);

        // SettingPage stores a new value; the next order picked starts from it.
        RegistryUtil.SetValue("auto_order_pickup_minute", "25분");
        // The stored value is read again on selection, so the second order starts at 25분, not at
        // the 20분 chosen for the first.
        await SelectAsync(vm, second, 0);
        Assert.Equal("25분", vm.PickupRequestMinute);
        await CloseAsync(app, vm);
    });

    [Fact]
    public void RequestPickupThenCompleteByHandAndThroughLockerEvents() => AppServices.OnUiThread(async () =>
    {
        await using var server = await StandInServer.StartAsync();
        var (app, vm) = await OpenAsync(server, locker: true);
        var byHand = await PlaceOrderAsync(server);
        await SelectAsync(vm, byHand, 0);
        // Accepting moves the order to PREPARING and registers it at the locker.
        vm.AcceptOrderCommand.Execute("10분");
        Assert.True(await StatusBecomes(app, byHand, "PREPARING"));
        var simpleId = (await DetailAsync(app, byHand)).ViewSimpleId;
        Assert.True(await AtLocker(server, simpleId));

        // Marks the order READY. It then sits in tab 1, so it is selected again there before it is
        // completed.
        vm.RequestPickupCommand.Execute(null);
        Assert.True(await StatusBecomes(app, byHand, "READY"));
        await SelectAsync(vm, byHand, 1);
        vm.CompleteOrderCommand.Execute(null);
        Assert.True(await StatusBecomes(app, byHand, "DONE"));
        // DONE also takes the order off the locker's active list.
        Assert.True(await AtLocker(server, simpleId, held: false));

        var byLocker = await PlaceOrderAsync(server);
        await SelectAsync(vm, byLocker, 0);
        vm.AcceptOrderCommand.Execute("10분");
        simpleId = (await DetailAsync(app, byLocker)).ViewSimpleId;
        Assert.True(await AtLocker(server, simpleId));
        // The locker user's scan alone makes the order READY, with no command from the screen.
        await AtLockerUser(server, simpleId, "scanned");
        Assert.True(await StatusBecomes(app, byLocker, "READY"));
        // Taking the order out of the locker makes it DONE.
        await AtLockerUser(server, simpleId, "taken");
        Assert.True(await StatusBecomes(app, byLocker, "DONE"));
        // Once connected and its version known, the locker is brought to the feed's latest firmware.
        await AppServices.Until(() => app.GetRequiredService<IPickupFacade>().LastKnownVersion == "1.2.0");
        await CloseAsync(app, vm);
    });

    [Fact]
    public void RejectSendsThePickedKoreanReasonAsItsEnumValue() => AppServices.OnUiThread(async () =>
    {
        await using var server = await StandInServer.StartAsync();
        var (app, vm) = await OpenAsync(server);
        var orderNo = await PlaceOrderAsync(server);
        await SelectAsync(vm, orderNo, 0);

        vm.OpenPopupOrderRejectCommand.Execute(null);
        // The reason is picked as its displayed text.
        vm.SelectedReason = "품절";
        vm.RejectOrderCommand.Execute(null);

        Assert.True(await StatusBecomes(app, orderNo, "CANCELLED"));
        // The last log note holds the enum value followed by the text that was picked.
        Assert.Equal("SOLD_OUT 품절", (await DetailAsync(app, orderNo)).OrderLogs.Last().Note);
        // The popup closes once the reject has been sent.
        Assert.False(vm.IsPopupOrderReject);
        await CloseAsync(app, vm);
    });

    [Fact]
    public void CancelIsRefusedForAPosOrderAndDoneForAnAppOrder() => AppServices.OnUiThread(async () =>
    {
        await using var server = await StandInServer.StartAsync();
        var (app, vm) = await OpenAsync(server);
        var toasts = new List<string>();
        // Collects toast messages so the refusal text can be checked.
        vm.SetToastMessage += t => toasts.Add(t.Message);

        // The seed's SHOP_POS order waits in the pickup tab.
        vm.TabChangedCommand.Execute(vm.Tabs[1]);
        // The seeded POS order is found by its OrderSource, because the test does not know its
        // number.
        await AppServices.Until(() => List.Orders.Any(o => o.OrderSource == "SHOP_POS"));
        var posOrder = List.Orders.First(o => o.OrderSource == "SHOP_POS").OrderId;
        await SelectAsync(vm, posOrder, 1);
        vm.OpenPopupOrderCancelCommand.Execute(null);
        // For a POS order the popup stays closed and a toast explains why.
        Assert.False(vm.IsPopupOrderCancel);
        Assert.Contains("Please cancel POS orders directly on the POS.", toasts);

        var orderNo = await PlaceOrderAsync(server);
        // Accepted through the facade rather than the screen, then the list is refreshed before
        // the card is selected.
        await app.GetRequiredService<IOrderFacade>().AcceptOrderAsync(orderNo, 10);
        vm.CheckOrderCommand.Execute(null);
        await SelectAsync(vm, orderNo, 0);
        vm.OpenPopupOrderCancelCommand.Execute(null);
        Assert.True(vm.IsPopupOrderCancel);
        // A reason that matches no fixed one is sent as OTHER, as the note asserted below shows.
        vm.SelectedReason = "주문이 밀려 있어서 취소";
        vm.CancelOrderCommand.Execute(null);

        Assert.True(await StatusBecomes(app, orderNo, "CANCELLED"));
        Assert.Equal("OTHER 주문이 밀려 있어서 취소", (await DetailAsync(app, orderNo)).OrderLogs.Last().Note);
        // The POS order is left untouched at READY.
        Assert.Equal("READY", (await DetailAsync(app, posOrder)).OrderStatus);
        await CloseAsync(app, vm);
    });

    [Fact]
    public void CompleteAllDonesTheWaitingOrders() => AppServices.OnUiThread(async () =>
    {
        await using var server = await StandInServer.StartAsync();
        var (app, vm) = await OpenAsync(server);
        // The seeded data puts exactly one order in tab 1 at the start.
        await AppServices.Until(() => vm.Tabs[1].Count == 1);

        vm.OpenCompletePickupAllCommand.Execute(null);
        Assert.True(vm.IsPopupCompletePickupAll);
        // The confirmation message carries the count, 1.
        Assert.Contains("1", vm.CompletePickupAllMessage);
        vm.ConfirmPopupCompletePickupAllCommand.Execute(null);

        // All three tab counts are awaited together, since the lists update as they reload.
        await AppServices.Until(() => vm.Tabs[0].Count == 1 && vm.Tabs[1].Count == 0 && vm.Tabs[2].Count == 2);
        Assert.False(vm.IsPopupCompletePickupAll);
        await CloseAsync(app, vm);
    });

    [Fact]
    public void PauseSetsTheShopOperatingStatusAndTheSocketReportsIt() => AppServices.OnUiThread(async () =>
    {
        await using var server = await StandInServer.StartAsync();
        var (app, vm) = await OpenAsync(server);
        string? pushed = null;
        // Subscribed before the pause, so the status pushed over the socket is caught.
        app.GetRequiredService<ISocketFacade>().OnShopOperatingStatusChanged += p => pushed = p.NewStatus;

        vm.SetPauseOrderTime("30분");

        await AppServices.Until(() => pushed == "PAUSE" && vm.OperatingStatus == "PAUSE");
        // The shop's record on the server also reads PAUSE.
        Assert.Equal("PAUSE", (await app.GetRequiredService<IShopFacade>().GetShopAsync("S0001")).Data!.OperatingStatus);
        await CloseAsync(app, vm);
    });
}
