/*
 * Checks two service rules. One is how a stored pickup-minute value is parsed and normalized. The
 * other is how items and option groups are listed, and which groups drop out once an item is
 * discontinued.
 */
using Microsoft.Extensions.DependencyInjection;
using PosAgent.Services.Item.Facade;
using PosAgent.Services.Setting;
using Xunit;
using static PosAgent.Tests.AppServices;

namespace PosAgent.Tests;

public class ServicesRuleTests
{
    /// <summary>
    /// Out-of-range values are clamped: 3 rises to 5 and 45 drops to 30. Empty, null or non-numeric
    /// input falls back to 5.
    /// </summary>
    [Theory]
    [InlineData("15분", 15)] // as SettingPage stores it
    [InlineData("20m", 20)]  // as PickupMinuteSetting formats it
    [InlineData("3m", 5)]
    [InlineData("45m", 30)]
    [InlineData("", 5)]
    [InlineData(null, 5)]
    [InlineData("abc", 5)]
    public void PickupMinutesReadEitherStoredFormAndStayWithin5To30(string? stored, int minutes)
    {
        Assert.Equal(minutes, PickupMinuteSetting.Parse(stored));
        // Normalize gives the same minutes in the "m" form.
        Assert.Equal($"{minutes}m", PickupMinuteSetting.Normalize(stored));
    }

    [Fact]
    public async Task ItemsComeInCategoryOrderAndOptionGroupsOncePerIdWithoutThoseOfDiscontinuedItems()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = Build();
        await LogInAsync(provider);
        var items = provider.GetRequiredService<IItemFacade>();

        var products = (await items.GetAllItemsAsync("S0001")).Data!;
        var groups = (await items.GetAllOptionGroupsAsync("S0001")).Data!;
        // Discontinuing I1 removes the option groups that hang only on it.
        await items.UpdateItemsStatusAsync("S0001", new List<string> { "I1" }, "DISCONTINUED");
        var groupsLeft = (await items.GetAllOptionGroupsAsync("S0001")).Data!;

        Assert.Equal(new[] { "Coffee Americano", "Coffee Cafe Latte", "Food Sandwich", "Food Cheesecake" }, products.Select(p => $"{p.CategoryName} {p.ItemName}"));
        // G1 hangs on both coffees; groups sort by display order, then name
        Assert.Equal(new[] { "G3", "G1", "G2" }, groups.Select(g => g.OptionGroupId));
        // G2 drops out; G1 stays because it also hangs on the other coffee.
        Assert.Equal(new[] { "G3", "G1" }, groupsLeft.Select(g => g.OptionGroupId));
    }
}
