using Microsoft.Extensions.DependencyInjection;
using PosAgent.Core.Utils;
using PosAgent.Services.Setting.Facade;
using PosAgent.ViewModels.Order;
using PosAgent.ViewModels.Setting;
using Xunit;
using static PosAgent.Tests.AppServices;

namespace PosAgent.Tests;

/// <summary>The order history and settings screens' jobs, through their view models.</summary>
public class HistorySettingTests
{
    [Fact]
    public async Task HistoryOfAPastDayIsFilteredByStatusAndShowsTheChosenOrder()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = Build();
        await LogInAsync(provider);
        var vm = provider.GetRequiredService<OrderHistoryViewModel>();
        // the stand-in's seed places its orders half an hour before now, its past ones a day earlier
        var yesterday = DateTime.Now.AddMinutes(-30).AddDays(-1).Date;

        vm.OpenPopupDatePickerCommand.Execute(null);
        vm.SelectedDate = yesterday;
        vm.SubmitPopupDatePickerCommand.Execute(null);
        // Waiting on both values makes sure the reload for the chosen date has filled the list,
        // two orders here, before filtering.
        await Until(() => vm.SearchDate == yesterday && vm.Orders.Count == 2);
        vm.FilterByStatusCommand.Execute("DONE");
        // Single throws unless the DONE filter leaves exactly one of the two orders.
        vm.SelectedOrder = vm.Orders.Single();

        Assert.False(vm.IsPopupDatePicker);
        Assert.Equal("DONE", vm.SelectedOrder.Status);
        await Until(() => vm.SelectedOrderDetail?.OrderNo == vm.SelectedOrder.OrderNo);
    }

    [Fact]
    public async Task AlertSoundSettingsAreSavedAndReadBack()
    {
        // The stored sound is emptied and the other two values are seeded in raw form to give a
        // known start; the test expects "15m" to read back as "15분" and "3장" to stay as it is.
        RegistryUtil.SetValue("notification_sound_pickup_json", "");
        RegistryUtil.SetValue("auto_order_pickup_minute", "15m");
        RegistryUtil.SetValue("order_sheet_print_count", "3장");
        // The first container is disposed before another is built, so the values read back must
        // have been stored, not just held in the singleton view model.
        using (var provider = Build())
        {
            var vm = provider.GetRequiredService<SettingViewModel>();
            vm.IsSelectedSound3 = true;
            // A volume of 3/5 is expected to read back as SoundVolumeLevel 3.
            vm.SoundVolume = 3 / 5.0;
            vm.RepeatCount = 2;
        }

        using var reopened = Build();
        var read = reopened.GetRequiredService<SettingViewModel>();

        Assert.True(read.IsSelectedSound3);
        Assert.False(read.IsSelectedSound1);
        Assert.Equal((3, 2), (read.SoundVolumeLevel, read.RepeatCount));
        Assert.Equal("alert-sound3", (await reopened.GetRequiredService<ISettingFacade>().LoadNotificationSoundAsync("pickup")).FileName);
        Assert.Equal(("15분", "3장"), (read.AutoOrderPickupMinute, read.OrderSheetPrintCount));
    }
}
