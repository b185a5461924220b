/*
 * Tests the locker and machine clients against StandInServer without the order screen.
 * ConnectAsync wires only the services the locker needs, stores a PickupSetting aimed at the
 * server, then connects PickupFacade and runs one health poll, so the connection and firmware
 * version are known before a test starts. The tests then register an order and drive the locker's
 * scan, run the firmware auto-updater on two providers in turn, and race a machine health poll
 * against a disconnect.
 */
using Microsoft.Extensions.DependencyInjection;
using PosAgent.Core.App;
using PosAgent.Models.Order;
using PosAgent.Models.Pickup;
using PosAgent.Models.Setting;
using PosAgent.Services.Machine.Facade;
using PosAgent.Services.Pickup;
using PosAgent.Services.Pickup.Facade;
using PosAgent.Services.Pos;
using PosAgent.Services.Setting.Facade;
using Xunit;

namespace PosAgent.Tests;

public class PickupTests
{
    /// <summary>
    /// The locker's part of App.ConfigureServices, with the stored PickupSetting pointing at the stand-in,
    /// and its PickupFacade connected and through its first health poll (its timer's first comes after 2 s).
    /// </summary>
    private static async Task<ServiceProvider> ConnectAsync(StandInServer server)
    {
        var services = new ServiceCollection();
        services.AddSingleton<IPosService>(_ => new PosService());
        services.AddSingleton<ISettingFacade, SettingFacade>();
        services.AddSingleton<IPickupFacade, PickupFacade>();
        services.AddSingleton<IFirmwareDownloader, FirmwareDownloader>();
        services.AddSingleton<IFirmwareAutoUpdater, FirmwareAutoUpdater>();
        var provider = services.BuildServiceProvider();
        await provider.GetRequiredService<ISettingFacade>().SavePickupSettingAsync(new PickupSetting
        {
            Enabled = true,
            Host = "127.0.0.1",
            Port = new Uri(server.Url).Port,
            HealthCheckSeconds = 1
        });
        // The concrete type is used so ConnectAsync and PollHealthOnceAsync can be called directly
        // instead of waiting on the timer.
        var pickup = (PickupFacade)provider.GetRequiredService<IPickupFacade>();
        await pickup.ConnectAsync();
        // After this poll LastKnownVersion is filled, which the updater test reads at once.
        await pickup.PollHealthOnceAsync();
        return provider;
    }

    [Fact]
    public async Task RegisteredOrderIsReportedReadyAndCancelLeavesNoActiveOrder()
    {
        await using var server = await StandInServer.StartAsync();
        await using var provider = await ConnectAsync(server);
        var pickup = provider.GetRequiredService<IPickupFacade>();
        var ready = new TaskCompletionSource<PickupReadyEvent>();
        pickup.OnPickupReady += e => ready.TrySetResult(e);
        // DisplayOrderNo 7 becomes the locker number 0007 that the scan URL uses. The two lines
        // hold three units in all.
        var order = new OrderDetailResponse
        {
            DisplayOrderNo = 7,
            OrderLines = new()
            {
                new OrderLineDetail { ShopItemId = "I1", ItemName = "Latte", Qty = 2 },
                new OrderLineDetail { ShopItemId = "I2", ItemName = "Bagel", Qty = 1 }
            }
        };

        Assert.True(pickup.IsConnected);
        Assert.True(await pickup.RegisterOrderAsync(order));
        using var http = new HttpClient();
        (await http.PostAsync(server.Url + "/standin/pickup/orders/0007/scanned", null)).EnsureSuccessStatusCode();
        var e = await ready.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal("0007", e.OrderNo);
        Assert.Equal(3, e.ScannedItems); // one locker item per unit

        // One active order before the cancel and none after, with the cancel made by ViewSimpleId.
        Assert.Single(await pickup.GetActiveOrdersAsync());
        Assert.True(await pickup.CancelOrderAsync(order.ViewSimpleId));
        Assert.Empty(await pickup.GetActiveOrdersAsync());
        await pickup.DisconnectAsync();
    }

    [Fact]
    public async Task AutoUpdaterUpdatesAnOlderLockerAndSkipsACurrentOne()
    {
        await using var server = await StandInServer.StartAsync();
        // A static setting, assigned before any provider is built.
        AppConfig.CurrentEnvironment = AppEnvironment.Live;
        await using (var provider = await ConnectAsync(server))
        {
            var pickup = provider.GetRequiredService<IPickupFacade>();
            // After the first poll the locker reports 1.1.0.
            Assert.Equal("1.1.0", pickup.LastKnownVersion);
            Assert.Equal(FirmwareAutoUpdateResult.Updated, await provider.GetRequiredService<IFirmwareAutoUpdater>().TryAutoUpdateAsync());
            // The version read after the update is the new one.
            Assert.Equal("1.2.0", pickup.LastKnownVersion);
            await pickup.DisconnectAsync();
        }

        // The next start of the program finds the locker at the feed's latest version.
        await using (var provider = await ConnectAsync(server))
        {
            var pickup = provider.GetRequiredService<IPickupFacade>();
            // A fresh provider connects to the same server, which now reports 1.2.0, so the
            // updater skips.
            Assert.Equal(FirmwareAutoUpdateResult.SkippedUpToDate, await provider.GetRequiredService<IFirmwareAutoUpdater>().TryAutoUpdateAsync());
            await pickup.DisconnectAsync();
        }
    }

    [Fact]
    public async Task MachineHealthPollThatEndsAfterDisconnectLeavesItDisconnected()
    {
        await using var server = await StandInServer.StartAsync();
        // Built by hand, without DI.
        var setting = new SettingFacade(new PosService());
        await setting.SaveMachineSettingAsync(new MachineSetting { Enabled = true, Host = "127.0.0.1", Port = new Uri(server.Url).Port, HealthCheckSeconds = 1 });
        var machine = new MachineFacade(setting);
        await machine.ConnectAsync();
        Assert.True(machine.IsActive);

        // The poll is started but not awaited, so the disconnect runs while it is still in flight.
        // It is awaited only afterwards.
        var poll = machine.PollHealthOnceAsync();
        await machine.DisconnectAsync();
        await poll;

        // A poll that ends after the disconnect must not mark the machine connected or active
        // again.
        Assert.False(machine.IsConnected);
        Assert.False(machine.IsActive);
    }
}
