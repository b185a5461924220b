/*
 * Flips the sold-out and on-sale flags on rows of ProductViewModel and OptionViewModel, then waits
 * for the view model to send the change and reload. Each test starts StandInServer, builds and
 * logs in the app, and waits for the seeded rows before touching them. The refusal tests switch
 * AppState.Instance.ShopInfo to S9999 after loading. The next change is then refused, and the row
 * returns to the status the server holds.
 */
using Microsoft.Extensions.DependencyInjection;
using PosAgent.Core.App;
using PosAgent.Models.Shop;
using PosAgent.Models.View;
using PosAgent.Services.Item.Facade;
using PosAgent.ViewModels.Product;
using Xunit;
using static PosAgent.Tests.AppServices;

namespace PosAgent.Tests;

/// <summary>Sold-out switches of the product and option screens, through their view models against the stand-in.</summary>
public class ProductOptionTests
{
    [Fact]
    public async Task ProductIsMarkedSoldOutAndBackOnSale()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = Build();
        await LogInAsync(provider);
        var vm = provider.GetRequiredService<ProductViewModel>();
        // Looked up anew on each call rather than held, so checks read whatever row is displayed
        // after a reload.
        ProductDetailViewModel Americano() => vm.DisplayedProducts.Single(p => p.ItemName == "Americano");
        // Four products, one of them already sold out in the seed.
        await Until(() => vm.DisplayedProducts.Count == 4 && vm.SoldOutCount == 1);

        // Setting the flag alone sends the change; the count reaching 2 shows the server took it.
        Americano().IsSoldOut = true;
        await Until(() => vm.SoldOutCount == 2 && vm.DisplayedProducts.Count == 4 && Americano().IsSoldOut);
        Americano().IsOnSale = true;

        await Until(() => vm.SoldOutCount == 1 && vm.DisplayedProducts.Count == 4 && Americano().IsOnSale);
    }

    [Fact]
    public async Task RefusedProductStatusChangeShowsAWarning()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = Build();
        await LogInAsync(provider);
        var vm = provider.GetRequiredService<ProductViewModel>();
        ViewToastMessageInfo? toast = null;
        vm.SetToastMessage += info => toast = info;
        await Until(() => vm.DisplayedProducts.Count == 4);
        // Switched after loading, so the rows come from S0001 while the change goes out under
        // S9999.
        AppState.Instance.ShopInfo = new GetShopResponse { ShopCode = "S9999" };

        var product = vm.DisplayedProducts[0];
        product.IsSoldOut = true;

        await Until(() => toast != null && !product.IsSoldOut); // the row shows the server's status again
        Assert.Equal(("WarningIcon", "Access denied."), (toast!.MessageType, toast.Message));
    }

    [Fact]
    public async Task RefusedOptionStatusChangeShowsAWarningAndTheServersStatus()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = Build();
        await LogInAsync(provider);
        var vm = provider.GetRequiredService<OptionViewModel>();
        ViewToastMessageInfo? toast = null;
        vm.SetToastMessage += info => toast = info;
        await Until(() => vm.DisplayedOptions.Count == 2);
        AppState.Instance.ShopInfo = new GetShopResponse { ShopCode = "S9999" };
        var option = vm.DisplayedOptions.Single(o => o.OptionPosId == "OP2");

        option.IsSoldOut = true;

        // The refused option shows on sale again.
        await Until(() => toast != null && option.IsOnSale);
        Assert.Equal(("WarningIcon", "Access denied."), (toast!.MessageType, toast.Message));
    }

    [Fact]
    public async Task OptionIsMarkedSoldOutUnderEveryGroupSharingItsPosId()
    {
        await using var server = await StandInServer.StartAsync();
        using var provider = Build();
        await LogInAsync(provider);
        var vm = provider.GetRequiredService<OptionViewModel>();
        await Until(() => vm.DisplayedOptions.Count == 2);

        // OP2 is marked once, through a single row.
        vm.DisplayedOptions.Single(o => o.OptionPosId == "OP2").IsSoldOut = true;

        await Until(() => vm.SoldOutCount == 1 && vm.DisplayedOptions.Count == 2);
        var groups = (await provider.GetRequiredService<IItemFacade>().GetAllOptionGroupsAsync("S0001")).Data!;
        var statuses = groups.SelectMany(g => g.Options).Select(o => (o.OptionId, o.Status)).Distinct();
        // O2 and O3 share OP2, so both turn SOLD_OUT. Distinct collapses an option listed under
        // several groups.
        Assert.Equal(new[] { ("O1", "ON_SALE"), ("O2", "SOLD_OUT"), ("O3", "SOLD_OUT") }, statuses.OrderBy(s => s.OptionId));
    }
}
