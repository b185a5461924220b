/*
 * Builds receipts, order sheets and daily closing reports as lists of ReceiptLine and prints them
 * on the single serial printer PrinterUtil holds; it also posts orders as JSON to a remote order
 * endpoint. Each print method assembles its lines from the shared helpers (Header, Items, Payment,
 * Yen) and passes them to Print, which picks between a raster image and plain text TextWidth
 * columns wide. The port and speed are static on PrinterUtil, so SetPrinter or SetPrinters has to
 * run before printing, and whatever it sets applies to every later print.
 */
using System.Text;
using Newtonsoft.Json;
using PosAgent.Core.Utils;
using PosAgent.Models.Order;
using PosAgent.Models.Setting;
using PosAgent.Models.Shop;
using PosAgent.Models.UPCloud;

namespace PosAgent.Services.Pos
{
    /// <summary>
    /// POSサービス: 伝票を ReceiptLine で組み、PrinterUtil のシリアルプリンタへ出す。UPCloud へ注文を送る。
    /// </summary>
    public class PosService : IPosService
    {
        /// <summary>UPCloud 注文受付 URL。POSAGENT_UPCLOUD_URL があればそちらを使う。</summary>
        private const string UPCloudUrl = "https://upcloud.service.example/api/orders";

        /// <summary>テキスト印刷の1行の桁数 (80mm 紙, Font A)。</summary>
        private const int TextWidth = 48;

        /// <summary>
        /// One client is shared by every instance and call; a send that takes longer than 10
        /// seconds is cancelled with an exception, which the catch in SendOrderForUPCloudAsync
        /// logs.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public void SetPrinter(PrinterSetting printerSetting)
        {
            // These are static fields, so the values remain in force until the next call;
            // PortSpeed is an index into the baud-rate table, not a baud rate.
            PrinterUtil.PORT_NUM = printerSetting.PortNum;
            PrinterUtil.PORT_SPEED = printerSetting.PortSpeed;
        }

        // PrinterUtil は1ポートのみなので先頭のプリンタを使う。
        public void SetPrinters(List<PrinterSetting> printerSettings)
        {
            // An empty list leaves the current port and speed unchanged, and entries after the
            // first are ignored.
            if (printerSettings.Count > 0)
                SetPrinter(printerSettings[0]);
        }

        public void PrintTest()
        {
            Print(new List<ReceiptLine>
            {
                ReceiptLine.Title("テスト印刷"),
                ReceiptLine.LabelValue("ポート", $"COM{PrinterUtil.PORT_NUM}"),
                ReceiptLine.LabelValue("日時", DateTime.Now.ToString("yy.MM.dd HH:mm")),
                ReceiptLine.HeavyRule,
            });
        }

        public void PrintOrderReceipt(string storeName, OrderDetailResponse order)
        {
            // Sections print in this order: title and store, order number and time, items with
            // prices, subtotal, discounts, total in bold, then the payment lines, which end with
            // the heavy rule.
            var lines = new List<ReceiptLine> { ReceiptLine.Title("レシート"), ReceiptLine.Center(storeName) };
            lines.AddRange(Header(order));
            lines.AddRange(Items(order, true));
            lines.Add(ReceiptLine.SingleRule);
            lines.Add(ReceiptLine.LabelValue("小計", order.ViewTotalOrderPrice));
            // Each discount is labelled with its item name, or with its discount type when the
            // name is null.
            if (order.HasViewDiscount)
                lines.AddRange(order.OrderDiscounts.Select(d => ReceiptLine.LabelValue(d.ItemName ?? d.DiscountType, d.ViewDiscountAmount)));
            lines.Add(ReceiptLine.LabelValue("合計", order.ViewTotalPayPrice, bold: true));
            lines.AddRange(Payment(order));
            Print(lines);
        }

        public void PrintRyosusho(string storeName, OrderDetailResponse order)
        {
            // Opens with the paid total in large type, then the store name, address and
            // registration number; a null address or number prints as an empty value. No item
            // lines follow.
            var lines = new List<ReceiptLine>
            {
                ReceiptLine.Title("領収書"),
                ReceiptLine.Center(order.ViewTotalPayPrice, ReceiptLineSize.Large),
                ReceiptLine.Center("上記正に領収いたしました"),
                ReceiptLine.Blank,
                ReceiptLine.Line(storeName),
                ReceiptLine.Line(order.ShopAddress ?? ""),
                ReceiptLine.LabelValue("登録番号", order.BizNum ?? ""),
            };
            lines.AddRange(Header(order));
            lines.AddRange(Payment(order));
            Print(lines);
        }

        public void PrintOrderSheet(OrderDetailResponse order)
        {
            var lines = new List<ReceiptLine>
            {
                ReceiptLine.Title("注文書"),
                ReceiptLine.Center(order.ViewOrderWhereNo, ReceiptLineSize.Large),
                ReceiptLine.Center(order.ViewOrderFullTime),
                ReceiptLine.SingleRule,
            };
            lines.AddRange(Items(order, false));
            // The memo block, with its own rule, appears only when the memo contains
            // non-whitespace text.
            if (!order.IsWhiteSpaceViewOrderMemo)
                lines.AddRange(new[] { ReceiptLine.SingleRule, ReceiptLine.Line(order.ViewOrderMemo, ReceiptLineSize.Medium) });
            lines.Add(ReceiptLine.HeavyRule);
            Print(lines);
        }

        public void PrintSalesClosingReport(string storeName, DailySalesClosingResponse closing)
        {
            // A null NetSalesAmount falls back to the gross amount, and a null discount count or
            // amount prints as 0.
            var lines = new List<ReceiptLine>
            {
                ReceiptLine.Title("日計表"),
                ReceiptLine.Center(storeName),
                ReceiptLine.LabelValue("営業日", closing.BusinessDate),
                ReceiptLine.LabelValue("登録番号", closing.BizNum ?? ""),
                ReceiptLine.DoubleRule,
                ReceiptLine.LabelValue("総売上", Yen(closing.DisplayGrossSalesAmount), bold: true),
                ReceiptLine.LabelValue("取引件数", $"{closing.DisplayTransactionCount}"),
                ReceiptLine.LabelValue("純売上", Yen(closing.NetSalesAmount ?? closing.DisplayGrossSalesAmount)),
                ReceiptLine.LabelValue($"取消 {closing.CancellationCount}件", Yen(closing.CancellationAmount)),
                ReceiptLine.LabelValue($"割引 {closing.DiscountCount ?? 0}件", Yen(closing.DiscountAmount ?? 0)),
                ReceiptLine.SingleRule,
            };
            lines.AddRange(closing.Taxes.Select(t => ReceiptLine.LabelValue($"{t.TaxType} {t.TaxRate}%", $"{Yen(t.SalesAmount)} (税 {Yen(t.TaxAmount)})")));
            lines.Add(ReceiptLine.SingleRule);
            // Payment methods and then sales channels are printed as item rows, so the transaction
            // count sits in the quantity column and the amount at the right edge.
            lines.AddRange(closing.Payments.Select(p => ReceiptLine.Item(p.PaymentMethod, $"{p.TransactionCount}件", Yen(p.Amount))));
            lines.AddRange(closing.SalesChannels.Select(c => ReceiptLine.Item(c.SalesChannel, $"{c.TransactionCount}件", Yen(c.Amount))));
            lines.Add(ReceiptLine.HeavyRule);
            Print(lines);
        }

        public async Task SendOrderForUPCloudAsync(OrderDetailResponse order, UPCloudSetting setting)
        {
            // Amount and PaymentAmount both take order.PaymentAmount; each order line carries the
            // order's creation time, and its options get SortNumber 1, 2, 3 in list order.
            var request = new UPCloudOrderRequest
            {
                OrderKey = order.OrderNo,
                OrderType = order.OrderType,
                CallNumber = order.ViewSimpleId,
                CallMobileNumber = order.UserPhone,
                TotalAmount = order.TotalAmount,
                Amount = order.PaymentAmount,
                DiscountAmount = order.TotalDiscount,
                PaymentAmount = order.PaymentAmount,
                OrderDateTime = order.CreatedAt,
                ItemList = order.OrderLines.Select(l => new UPCloudItem
                {
                    ItemCode = l.ShopItemId,
                    ItemName = l.ItemName,
                    Price = l.ItemPrice,
                    AddPrice = l.OptionAmount,
                    Quantity = l.Qty,
                    TotalAmount = l.TotalAmount,
                    OrderDateTime = order.CreatedAt,
                    ToppingOptionList = l.OrderOptions.Select((o, i) => new UPCloudToppingOption
                    {
                        UnitCode = o.ShopOptionId, UnitName = o.OptionName, Price = o.OptionPrice, Quantity = o.Qty, SortNumber = i + 1
                    }).ToList(),
                }).ToList(),
                PaymentList = new List<UPCloudPayment>
                {
                    new UPCloudPayment
                    {
                        // Only one payment entry is sent; a null card, approval, issuer or
                        // business number goes out as an empty string.
                        PaymentCode = order.PaymentMethod,
                        PaymentName = order.ViewPaymentMethod,
                        CardNumber = order.CardNo ?? "",
                        ApprovalNumber = order.ApprovalNo ?? "",
                        ApprovalDateTime = order.CreatedAt,
                        PaymentAmount = order.PaymentAmount,
                        IssuerName = order.CardName ?? "",
                        BusinessNumber = order.BizNum ?? "",
                    }
                },
            };

            // テナント値 (ClientKey, CompanyId, StoreCode, ServiceCode) は同名のヘッダで送る。
            var message = new HttpRequestMessage(HttpMethod.Post, Environment.GetEnvironmentVariable("POSAGENT_UPCLOUD_URL") ?? UPCloudUrl)
            {
                Content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json")
            };
            message.Headers.Add("ClientKey", setting.ClientKey);
            message.Headers.Add("CompanyId", setting.CompanyId);
            message.Headers.Add("StoreCode", setting.StoreCode);
            message.Headers.Add("ServiceCode", setting.ServiceCode);
            // Only the send, the body read and the parse are guarded: a timeout, a connection
            // error or malformed JSON is logged, and a non-success status is only logged with its
            // code, so the method completes normally in all of these cases.
            try
            {
                HttpResponseMessage response = await _httpClient.SendAsync(message);
                // An empty body deserializes to null, which is why the log line reads result
                // through null-conditionals.
                var result = JsonConvert.DeserializeObject<UPCloudOrderResponse>(await response.Content.ReadAsStringAsync());
                Logger.WriteLog($"[UPCloud] {order.OrderNo} → {(int)response.StatusCode} {result?.ResultCode} {result?.ResultMessage}");
            }
            catch (Exception ex)
            {
                Logger.WriteLog("[UPCloud] 送信失敗: " + ex.Message);
            }
        }

        /// <summary>注文番号・日時の行。</summary>
        private static IEnumerable<ReceiptLine> Header(OrderDetailResponse order) => new[]
        {
            ReceiptLine.LabelValue("注文番号", order.ViewOrderNo),
            ReceiptLine.LabelValue("注文日時", order.ViewOrderFullTime),
            ReceiptLine.SingleRule,
        };

        /// <summary>品目とオプションの行。注文書 (withPrice=false) は数量のみ。</summary>
        private static IEnumerable<ReceiptLine> Items(OrderDetailResponse order, bool withPrice) =>
            order.OrderLines.SelectMany(l => l.OrderOptions
                .Select(o => ReceiptLine.Option(o.OptionName, $"{o.Qty}", withPrice && o.TotalAmount != 0 ? Yen(o.TotalAmount) : ""))
                .Prepend(ReceiptLine.Item(l.ItemName, $"{l.Qty}", withPrice ? l.ViewItemTotalPrice : "", withPrice ? ReceiptLineSize.Normal : ReceiptLineSize.Medium)));

        /// <summary>支払方法の行。カード払いはカード名・番号と承認番号も出す。</summary>
        private static IEnumerable<ReceiptLine> Payment(OrderDetailResponse order) =>
            new[] { ReceiptLine.LabelValue("お支払い", order.ViewPaymentMethod) }
                .Concat(string.IsNullOrEmpty(order.CardNo) ? Array.Empty<ReceiptLine>() : new[]
                {
                    ReceiptLine.LabelValue(order.CardName ?? "", order.CardNo),
                    ReceiptLine.LabelValue("承認番号", order.ApprovalNo ?? ""),
                })
                .Append(ReceiptLine.HeavyRule);

        /// <summary>
        /// N0 formats with the current culture's grouping and no decimals; for example, 12345
        /// becomes "¥12,345" where the group separator is a comma.
        /// </summary>
        private static string Yen(decimal amount) => $"¥{amount:N0}";

        /// <summary>フォントで描ける端末ではラスタ画像、それ以外はテキストで印刷する。</summary>
        private static void Print(List<ReceiptLine> lines)
        {
            // The raster path is taken only on Windows when the renderer finds its font; otherwise
            // ToText lays the same lines out as text, and any kind without a case there prints
            // only its Text.
            if (OperatingSystem.IsWindows() && ReceiptImageRenderer.IsFontAvailable())
                PrinterUtil.PrintRaw(ReceiptImageRenderer.Render(lines, null));
            else
                PrinterUtil.PrintText(ToText(lines));
        }

        /// <summary>ReceiptLine を TextWidth 桁のテキストにする (全角は2桁)。</summary>
        private static string ToText(IEnumerable<ReceiptLine> lines) => string.Concat(lines.Select(l => l.Kind switch
        {
            ReceiptLineKind.Center or ReceiptLineKind.Title => Spaces((TextWidth - Cols(l.Text)) / 2) + l.Text,
            ReceiptLineKind.Right => Spaces(TextWidth - Cols(l.Text)) + l.Text,
            ReceiptLineKind.LabelValue => l.Text + Spaces(TextWidth - Cols(l.Text) - Cols(l.Value)) + l.Value,
            ReceiptLineKind.Item or ReceiptLineKind.Option => Row((l.Kind == ReceiptLineKind.Option ? "  >" : "") + l.Text, l.Qty, l.Value),
            ReceiptLineKind.SingleRule => new string('-', TextWidth),
            ReceiptLineKind.DoubleRule => new string('=', TextWidth),
            ReceiptLineKind.HeavyRule => new string('#', TextWidth),
            _ => l.Text,
        } + "\n"));

        /// <summary>品目行: 数量は36桁目、値は行末に右寄せ。</summary>
        private static string Row(string name, string? qty, string? value) =>
            name + Spaces(36 - Cols(name) - Cols(qty)) + (qty + Spaces(TextWidth - 36 - Cols(value)) + value).TrimEnd();

        /// <summary>
        /// Chars below U+0100 take one column and all others two, so "¥500" is 4 columns and "小計"
        /// is 4. In Row, name "Coffee" with qty "2" gets 36 - 6 - 1 = 29 spaces, so the quantity
        /// ends in column 36; value "¥500" then gets 48 - 36 - 4 = 8 spaces and ends in column 48.
        /// </summary>
        private static int Cols(string? text) => (text ?? "").Sum(c => c < 0x100 ? 1 : 2);

        /// <summary>
        /// Never returns fewer than one space, so text too wide for its slot keeps one separating
        /// space and the line runs past TextWidth. A 10-column Title is centred with (48 - 10) / 2
        /// = 19 leading spaces.
        /// </summary>
        private static string Spaces(int count) => new string(' ', Math.Max(1, count));
    }
}
