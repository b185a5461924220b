/*
 * Checks what the print facade sends to a serial printer, and to the receiver behind
 * SendOrderForUPCloudAsync, for one fixed order. Printed uses socat to create a pseudo-terminal
 * named COMn in the working directory that copies everything written to it into a file. It runs
 * the print action and returns the file's contents once the size stops changing.
 * OrderViewModelTests uses Printed too. Printer settings are stored values, so each test stores
 * them before printing.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using PosAgent.Core.Utils;
using PosAgent.Models.Order;
using PosAgent.Models.Setting;
using PosAgent.Services.Pos;
using PosAgent.Services.Pos.Facade;
using PosAgent.Services.Setting.Facade;
using PosAgent.Stubs;
using Xunit;

namespace PosAgent.Tests;

public class PrintTests
{
    /// <summary>
    /// The amounts add up. The Latte is 2×500 plus 100 of options, 1,100; the Bagel is 700. The
    /// subtotal is 1,800, and the 150 coupon leaves 1,650 paid.
    /// </summary>
    private static readonly OrderDetailResponse Order = JsonConvert.DeserializeObject<OrderDetailResponse>("""
        {"orderNo":"O-1001","displayOrderNo":42,"orderType":"TAKE_OUT","orderSource":"FENTANIA_APPFIT",
         "paymentMethod":"CREDIT_CARD","cardName":"VISA","cardNo":"****1234","approvalNo":"A77","userPhone":"09012345678",
         "totalAmount":1800,"totalDiscount":150,"paymentAmount":1650,"createdAt":"2025-01-02T12:30:00",
         "orderLines":[
           {"shopItemId":"I1","itemName":"Latte","itemPrice":500,"qty":2,"totalPrice":1000,"optionAmount":100,"totalAmount":1100,
            "orderOptions":[{"shopOptionId":"P1","optionName":"Extra shot","optionPrice":50,"qty":2,"totalAmount":100}]},
           {"shopItemId":"I2","itemName":"Bagel","itemPrice":700,"qty":1,"totalPrice":700,"totalAmount":700}],
         "orderDiscounts":[{"discountType":"COUPON","discountAmount":150,"itemName":"Welcome coupon"}]}
        """)!;

    /// <summary>The services as App.ConfigureServices wires them.</summary>
    private static (PrintFacade, SettingFacade) Wire()
    {
        var pos = new PosService();
        var setting = new SettingFacade(pos);
        return (new PrintFacade(pos, setting), setting);
    }

    /// <summary>Runs socat as the printer on COM{port} in the working directory; gives what it was sent.</summary>
    internal static string Printed(int port, Action print)
    {
        // The link is the port name that the stored printer setting points to, resolved against
        // the working directory.
        string link = $"COM{port}", file = Path.GetFullPath($"printer{port}.bin");
        File.Delete(link);
        // Leftovers from an earlier run are removed, so the existence check below waits for this
        // socat.
        File.Delete(file);
        // -u copies one way, from the pty into the file. raw,echo=0 passes bytes unchanged and
        // echoes nothing back.
        var socat = Process.Start("socat", $"-u pty,link={link},raw,echo=0 CREATE:{file}")!;
        try
        {
            // Both paths must exist before printing, or the print would find no port.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(link) && File.Exists(file), 3000), "socat made no pty");
            print();
            long size = -1;
            // Stops once the size is above zero and equal on two reads 50 ms apart. After 3 s it
            // gives up and returns whatever is there.
            SpinWait.SpinUntil(() => { long now = new FileInfo(file).Length; bool still = now > 0 && now == size; size = now; Thread.Sleep(50); return still; }, 3000);
            return File.ReadAllText(file);
        }
        finally
        {
            // In finally, so a failed assert does not leave socat running. Only the link is
            // removed here; the file is deleted at the next start.
            socat.Kill();
            socat.WaitForExit();
            File.Delete(link);
        }
    }

    [Fact]
    public void OrderSheetOnAcceptPrintsTheStoredCountOfKitchenTicketsOnTheStoredPrinter()
    {
        // Port 41 with a count of two, so each text below appears exactly twice.
        RegistryUtil.SetValue("setting_printer_json", "[{\"portNum\":41,\"portSpeed\":7}]");
        RegistryUtil.SetValue("order_sheet_auto_print_yn", "Y");
        RegistryUtil.SetValue("order_sheet_print_count", "2장");
        var (print, _) = Wire();

        string sent = Printed(41, () => print.PrintOrderSheetOnAccept(Order));

        Assert.Equal(2, Regex.Matches(sent, "注文書").Count);
        // DisplayOrderNo 42 is padded to four digits.
        Assert.Equal(2, Regex.Matches(sent, "To-go 0042").Count);
        Assert.Equal(2, Regex.Matches(sent, "Latte").Count);
        Assert.Equal(2, Regex.Matches(sent, "Extra shot").Count);
        Assert.Equal(2, Regex.Matches(sent, "Bagel").Count);
    }

    [Fact]
    public async Task SummaryReceiptCarriesTheTotals()
    {
        var (print, setting) = Wire();
        // Stored through the facade this time, then read back to confirm the port.
        await setting.SavePrinterSettingsAsync(new List<PrinterSetting> { new PrinterSetting { PortNum = 43, PortSpeed = 7 } });
        Assert.Equal(43, (await setting.LoadPrinterSettingAsync()).PortNum);

        string sent = Printed(43, () => print.PrintSummaryReceipt("Test Shop", Order));

        Assert.Contains("Test Shop", sent);
        // The patterns accept any run of spaces between label and amount, since the receipt pads
        // its columns.
        Assert.Matches(@"小計 +¥1,800", sent);
        Assert.Matches(@"Welcome coupon +-¥150", sent);
        Assert.Matches(@"合計 +¥1,650", sent);
        // The Latte line shows quantity 2 and its 1,000 before options.
        Assert.Matches(@"Latte +2 +¥1,000", sent);
    }

    [Fact]
    public async Task UPCloudReceivesTheOrdersItemsAndAmounts()
    {
        await using var server = await StandInServer.StartAsync();
        // Cleared first, since the list is static and other tests add to it.
        UPCloudStandIn.Received.Clear();
        var (print, _) = Wire();

        await print.SendOrderForUPCloudAsync(Order);

        var got = Assert.Single(UPCloudStandIn.Received);
        // The call number is the padded display number.
        Assert.Equal(("O-1001", "0042", 1800m, 150m, 1650m), (got.OrderKey, got.CallNumber, got.TotalAmount, got.DiscountAmount, got.PaymentAmount));
        // Item totals include options: 1,100 for the Latte.
        Assert.Equal(new[] { ("Latte", 2m, 1100m), ("Bagel", 1m, 700m) }, got.ItemList.Select(i => (i.ItemName, i.Quantity, i.TotalAmount)));
        Assert.Equal("Extra shot", Assert.Single(got.ItemList[0].ToppingOptionList).UnitName);
        Assert.Equal(1650m, Assert.Single(got.PaymentList).PaymentAmount);
    }
}
