// Stand-in for the backend REST API (AppConfig.BaseUrl: the /v0 and /v1 paths the services in 003 call)
// and its notification WebSocket (AppConfig.WebSocketUrl, /ws). State lives in memory, seeded from
// backend-seed.json; /customer/orders plays the customer who places and cancels orders.
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PosAgent.Core.Utils;
using PosAgent.Models.Auth;
using PosAgent.Models.Coupon;
using PosAgent.Models.Item;
using PosAgent.Models.Order;
using PosAgent.Models.Point;
using PosAgent.Models.Project;
using PosAgent.Models.Shop;
using PosAgent.Models.Socket;
using PosAgent.Models.Stamp;
using PosAgent.Models.User;

namespace PosAgent.Stubs;

public class BackendApi
{
    private record Fail(string Code);
    private static readonly Fail Denied = new("ACCESS_DENIED");

    /// <summary>Order actions: the statuses each may start from and the status it leads to.</summary>
    private static readonly Dictionary<string, (string[] From, string To)> Moves = new()
    {
        ["ACCEPT"] = (new[] { "NEW" }, "PREPARING"),
        ["PICKUP_REQUEST"] = (new[] { "PREPARING" }, "READY"),
        ["DONE"] = (new[] { "PREPARING", "READY" }, "DONE"),
        ["CANCEL"] = (new[] { "NEW", "PREPARING", "READY" }, "CANCELLED"),
        ["REJECT"] = (new[] { "NEW" }, "CANCELLED"),
        ["CUSTOMER_CANCEL"] = (new[] { "NEW" }, "CANCELLED"),
    };

    private readonly BackendSeed _s;
    private readonly List<OrderDetailResponse> _orders = new();
    private readonly Dictionary<string, BackendAccount> _tokens = new();
    private readonly HashSet<string> _rewardOrderIds = new();
    private readonly List<(WebSocket Socket, string ShopCode)> _sockets = new();
    private readonly SemaphoreSlim _send = new(1);
    private int _seq;

    private BackendApi(BackendSeed seed)
    {
        _s = seed;
        foreach (var o in seed.Orders)
        {
            var at = DateTime.Now.AddDays(-(int?)o["daysAgo"] ?? 0).AddMinutes(-30);
            var order = (OrderDetailResponse)Place(o, at, false);
            foreach (var action in o["actions"]?.Values<string>() ?? Enumerable.Empty<string>())
                Apply(order, action!, 10, null, at = at.AddMinutes(5));
        }
    }

    public static void Map(WebApplication app)
    {
        var api = new BackendApi(JsonConvert.DeserializeObject<BackendSeed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "backend-seed.json")))!);
        api.MapRest(app);
        app.Map("/ws", c => api.Socket(c, app.Lifetime.ApplicationStopping));
    }

    private void MapRest(WebApplication app)
    {
        // 인증·프로젝트·매장
        Api(app, "POST", "/v0/auth/sign-in", c => _s.Accounts.FirstOrDefault(a => a.Id == c["id"] && a.Password == c["password"]) is { } account
            ? new PostSignInResponse { Token = NewToken(account), ExpiresAt = DateTime.UtcNow.AddHours(12) } : new Fail("UNAUTHORIZED"), token: false);
        Api(app, "GET", "/v0/project/info", c => _s.Projects.FirstOrDefault(p => p.ProjectId == c.Account!.ProjectId) is { } p
            ? new ProjectData { ProjectId = p.ProjectId, ProjectName = p.ProjectName, FeatureToggle = p.FeatureToggle, ApiKeyInfo = new ApiKeyInfo { ApiKey = NorvovexUtil.Encrypt(p.ApiKeyInfo!.ApiKey) } }
            : new Fail("NOT_FOUND_PROJECT"), project: false);
        Api(app, "GET", "/v0/shop/{shopCode}", c => ShopOf(c)?.Info ?? (object)Denied);
        Api(app, "PUT", "/v0/shop/{shopCode}/operating-status", c =>
        {
            if (ShopOf(c) is not { } shop) return Denied;
            if (c["shopOperatingStatus"] is not { Length: > 0 } status) return new Fail("INVALID_REQUEST");
            var info = shop.Info;
            Push(info.ShopCode, "SHOP_OPERATING_STATUS_CHANGED", new ShopOperatingStatusPayload { ProjectId = shop.ProjectId, ShopId = info.ShopId, ShopCode = info.ShopCode, ShopName = info.Name, PreviousStatus = info.OperatingStatus, NewStatus = status, OccurredAt = DateTime.Now.ToString("o") });
            info.OperatingStatus = status;
            return null;
        });
        Api(app, "GET", "/v0/shop/{shopCode}/schedule-setting", c => ShopOf(c)?.Schedule ?? (object)Denied);
        Api(app, "PUT", "/v0/shop/{shopCode}/schedule-setting", c => ShopOf(c) is { } shop ? shop.Schedule = c.Body : Denied);
        Api(app, "GET", "/v1/shop/{shopCode}/sales-closing", c => ShopOf(c) is { } shop ? SalesClosing(shop, DateTime.Parse(c["businessDate"], CultureInfo.InvariantCulture)) : Denied);

        // 주문
        Api(app, "GET", "/v0/orders", c => ShopOf(c) is { } shop
            ? Page(_orders.Where(o => o.ShopCode == shop.Info.ShopCode && o.CreatedAt.Date >= DateTime.Parse(c["from"]).Date && o.CreatedAt.Date <= DateTime.Parse(c["to"]).Date)
                .OrderByDescending(o => o.CreatedAt).Select(o => Summary(o, shop)), c) : Denied);
        Api(app, "GET", "/v0/orders/{orderNo}", c => OrderOf(c) ?? (object)new Fail("NOT_FOUND_ORDER"));
        Api(app, "PUT", "/v0/order/{orderNo}", c => Move(c, "ACCEPT", "PICKUP_REQUEST", "DONE"));
        Api(app, "POST", "/v0/order/{orderNo}/cancel", c => Move(c, "CANCEL", "REJECT"));
        Api(app, "POST", "/v0/order/{orderNo}/pickup-noti", c => OrderOf(c) is not { } o ? new Fail("NOT_FOUND_ORDER") : o.OrderStatus == "READY" ? null : new Fail("INVALID_ORDER_STATUS"));
        Api(app, "PUT", "/v0/orders/bulk-done", c =>
        {
            if (ShopOf(c) is not { } shop) return Denied;
            foreach (var o in _orders.Where(o => o.ShopCode == shop.Info.ShopCode && o.PaymentStatus == "PAID" && Moves["DONE"].From.Contains(o.OrderStatus)
                && o.CreatedAt.Date >= DateTime.Parse(c["from"]).Date && o.CreatedAt.Date <= DateTime.Parse(c["to"]).Date))
                Apply(o, "DONE");
            return null;
        });

        // 상품·옵션
        Api(app, "GET", "/v0/shops/{shopCode}/categories", c => ShopOf(c) is not { } shop ? Denied : new GetCategoriesResponse
        {
            Categories = shop.Categories.Select(k => new ItemCategory
            {
                CategoryId = k.CategoryId, CategoryPosId = k.CategoryPosId, CategoryName = k.CategoryName, CategoryNameEn = k.CategoryNameEn, CategoryNameJa = k.CategoryNameJa, DisplayOrder = k.DisplayOrder,
                Items = k.Items.Select(i => new ItemSummary { ShopItemId = i.ShopItemId, ItemPosId = i.ItemPosId, ItemName = i.ItemName, ItemNameEn = i.ItemNameEn, ItemNameJa = i.ItemNameJa, ThumbnailImageUrl = i.ThumbnailImageUrl ?? "", SalePrice = i.SalePrice, DisplayOrder = i.DisplayOrder, Status = i.Status }).ToList(),
            }).ToList(),
            Options = Options(shop).GroupBy(o => o.OptionId).Select(g => g.First())
                .Select(o => new OptionSummary { OptionId = o.OptionId, OptionName = o.Name, OptionNameEn = o.NameEn, OptionNameJa = o.NameJa, SalePrice = o.SalePrice, Status = o.Status }).ToList(),
        });
        Api(app, "GET", "/v0/shops/{shopCode}/categories/items", c => ShopOf(c) is { } shop ? new ShopItemCategoriesWithOptionsResponse { ShopName = shop.Info.Name, Categories = shop.Categories } : Denied);
        Api(app, "PUT", "/v0/shops/{shopCode}/items/status", c => ShopOf(c) is not { } shop ? Denied
            : SetStatus(shop.Categories.SelectMany(k => k.Items).Where(i => c.Body["itemIds"]!.Values<string>().Contains(i.ShopItemId)), c, (i, s) => i.Status = s));
        Api(app, "PUT", "/v0/shops/{shopCode}/options/status", c => ShopOf(c) is not { } shop ? Denied
            : SetStatus(Options(shop).Where(o => c.Body["optionIds"]!.Values<string>().Contains(o.OptionId)), c, (o, s) => o.Status = s));

        // 쿠폰
        Api(app, "GET", "/v0/coupons/history", c => ShopOf(c) is null ? Denied : FindMember(c) is not { } m ? new Fail("NOT_FOUND_USER") : Page(m.Coupons.Select(k => k.History), c));
        Api(app, "POST", "/v0/coupon/{couponNo}/use-without-item", c => UseCoupon(c, k => new PostUseWithoutItemCouponResponse { ProjectId = c["projectId"], ShopCode = c["shopCode"], CouponNo = k.CouponNo, UsedAt = k.UsedAt }));
        Api(app, "POST", "/v0/coupon/{couponNo}/use", c => UseCoupon(c, k => Discount<PostUseCouponResponse>(c, k)));
        Api(app, "POST", "/v0/coupon/{couponNo}/validate", c => UseCoupon(c, k => Discount<PostValidateCouponResponse>(c, k), validateOnly: true));
        Api(app, "PUT", "/v0/coupon/{couponNo}/use-cancel", c =>
        {
            if (ShopOf(c) is null) return Denied;
            if (_s.Members.SelectMany(m => m.Coupons).FirstOrDefault(k => k.CouponNo == c["couponNo"]) is not { } coupon) return new Fail("NOT_FOUND_USER_COUPON");
            if (coupon.Status != "USED") return new Fail("INVALID_REQUEST");
            (coupon.Status, coupon.UsedAt) = ("ISSUED", null);
            return null;
        });

        // 스탬프
        Api(app, "POST", "/v0/stamp/earn", c =>
        {
            if (ShopOf(c) is null) return Denied;
            if ((FindMember(c) ?? NewMember(c)) is not { } m) return new Fail("NOT_FOUND_USER");
            if (StampCount(c) <= 0) return new Fail("INVALID_REQUEST");
            if (!_rewardOrderIds.Add(c["orderId"])) return new Fail("DUPLICATE_REWARD_ORDER_ID");
            var stamp = new StampHistory { ReferenceId = $"R{++_seq:D6}", OccurredAt = DateTime.Now, StampCount = StampCount(c), Status = "ISSUED", IsCancelable = true };
            m.Stamps.Add(stamp);
            return new PostEarnStampResponse { RewardId = stamp.ReferenceId, EarnStampCount = stamp.StampCount, TotalStampCount = (int)m.StampCount, CreatedAt = stamp.OccurredAt };
        });
        Api(app, "POST", "/v0/stamp/check", c => ShopOf(c) is null ? Denied : FindMember(c) is not { } m ? new Fail("NOT_FOUND_USER")
            : new PostCheckStampResponse { EarnableStampCount = StampCount(c), CurrentStampCount = (int)m.StampCount });
        Api(app, "POST", "/v0/stamp/cancel", c =>
        {
            var m = _s.Members.FirstOrDefault(m => m.Stamps.Any(s => s.ReferenceId == c["rewardId"]));
            var stamp = m?.Stamps.First(s => s.ReferenceId == c["rewardId"]);
            if (stamp?.Status != "ISSUED") return new Fail("INVALID_REQUEST");
            (stamp.Status, stamp.IsCancelable) = ("CANCELED", false);
            return new PostCancelStampResponse { RewardId = stamp.ReferenceId, CanceledStampCount = stamp.StampCount, CurrentStampCount = (int)m!.StampCount };
        });
        Api(app, "GET", "/v0/stamps/history", c => ShopOf(c) is null ? Denied : FindMember(c) is not { } m ? new Fail("NOT_FOUND_USER") : Page(Enumerable.Reverse(m.Stamps), c));

        // 포인트 (요청 모델이 비어 있어 userSearchNo·amount·pointId를 읽는다)
        foreach (var op in new[] { "use", "earn" })
        {
            var (status, cancelled) = op == "use" ? ("USED", "USE_CANCELED") : ("EARNED", "EARN_CANCELED");
            Api(app, "POST", $"/v0/point/{op}", c =>
            {
                if (ShopOf(c) is null) return Denied;
                if (FindMember(c) is not { } m) return new Fail("NOT_FOUND_USER");
                if (!int.TryParse(c["amount"], out var amount) || amount <= 0) return new Fail(op == "use" ? "INSUFFICIENT_POINT_AMOUNT" : "INVALID_POINT_EARN_AMOUNT");
                if (op == "use" && m.PointBalance < amount) return new Fail("INSUFFICIENT_POINT_BALANCE");
                m.Points.Add(new PointHistory { PointId = $"PT{++_seq:D6}", Status = status, Amount = op == "use" ? -amount : amount, CreatedAt = DateTime.Now });
                return null;
            });
            Api(app, "POST", $"/v0/point/cancel-{op}", c =>
            {
                if (_s.Members.SelectMany(m => m.Points).FirstOrDefault(p => p.PointId == c["pointId"] && p.Status == status) is not { } point) return new Fail("NOT_FOUND_USER_POINT");
                point.Status = cancelled;
                return null;
            });
        }
        Api(app, "GET", "/v0/points/history", c => ShopOf(c) is null ? Denied : FindMember(c) is not { } m ? new Fail("NOT_FOUND_USER") : Page(Enumerable.Reverse(m.Points), c));
        Api(app, "GET", "/v0/points/balance", c => ShopOf(c) is null ? Denied : FindMember(c) is not { } m ? new Fail("NOT_FOUND_USER") : new { points = m.PointBalance });

        // 회원
        Api(app, "GET", "/v0/user/profile", c =>
        {
            if (ShopOf(c) is null) return Denied;
            if (FindMember(c) is not { } m) return new Fail("NOT_FOUND_USER");
            var p = m.Profile;
            p.StampCount = m.StampCount;
            p.Points = m.PointBalance;
            p.ActiveCoupons = m.Coupons.Where(k => k.Status == "ISSUED" && k.ExpiresAt > DateTime.Now).Cast<CouponInfo>().ToList();
            p.CouponCount = p.ActiveCoupons.Count;
            p.RecentOrders = _orders.Where(o => o.UserId == p.Id).OrderByDescending(o => o.CreatedAt).Take(5)
                .Select(o => new RecentOrder { OrderNo = long.Parse(o.OrderNo), CreatedAt = o.CreatedAt, OrderName = o.OrderName, OrderStatus = o.OrderStatus, Type = o.OrderType }).ToList();
            return p;
        });

        // 손님 역할 (stand-in 전용)
        Api(app, "POST", "/customer/orders", c => Place(c.Body, DateTime.Now, true), token: false);
        Api(app, "POST", "/customer/orders/{orderNo}/cancel", c =>
        {
            if (OrderOf(c) is not { } o) return new Fail("NOT_FOUND_ORDER");
            if (!Apply(o, "CUSTOMER_CANCEL", null, c["reason"])) return new Fail("INVALID_ORDER_STATUS");
            Push(o.ShopCode, "ORDER_CANCELLED", new OrderPayload { ShopCode = o.ShopCode, OrderNo = o.OrderNo, TotalAmount = o.TotalAmount });
            return o;
        }, token: false);
    }

    /// <summary>Maps one path; the handler runs under the state lock and answers HTTP 200 with {code,message,data}.</summary>
    private void Api(WebApplication app, string method, string path, Func<BackendCall, object?> handle, bool token = true, bool project = true)
        => app.MapMethods(path, new[] { method }, async (HttpContext http) =>
        {
            var text = await new StreamReader(http.Request.Body).ReadToEndAsync();
            var c = new BackendCall(http, text.Length > 0 ? JObject.Parse(text) : new JObject());
            string json;
            // Serialised under the lock too: the answer may be an order another request is changing.
            lock (_s)
            {
                var result = Authorize(c, token, project) ?? handle(c);
                json = JsonConvert.SerializeObject(result is Fail f
                    ? new { code = f.Code, message = f.Code, data = (object?)null } : new { code = "SUCCESS", message = "OK", data = result });
            }
            return Results.Content(json, "application/json");
        });

    private Fail? Authorize(BackendCall c, bool token, bool project)
    {
        if (!token) return null;
        var bearer = c.Http.Request.Headers.Authorization.ToString();
        if (!bearer.StartsWith("Bearer ") || !_tokens.TryGetValue(bearer[7..], out var account)) return new Fail("UNAUTHORIZED");
        c.Account = account;
        return project && c.Http.Request.Headers["Norvovex-Project-ID"] != account.ProjectId ? Denied : null;
    }

    private string NewToken(BackendAccount account)
    {
        var token = Guid.NewGuid().ToString("N");
        _tokens[token] = account;
        return token;
    }

    /// <summary>The shop named by the call (path, query or body), when it belongs to the caller's project.</summary>
    private BackendShop? ShopOf(BackendCall c, string? code = null)
    {
        code ??= c["shopCode"] is { Length: > 0 } camel ? camel : c["shop_code"];
        return _s.Shops.FirstOrDefault(s => s.Info.ShopCode == code && (c.Account == null || s.ProjectId == c.Account.ProjectId));
    }

    private OrderDetailResponse? OrderOf(BackendCall c) => _orders.FirstOrDefault(o => o.OrderNo == c["orderNo"] && ShopOf(c, o.ShopCode) != null);

    private static IEnumerable<ShopOptionDto> Options(BackendShop shop) => shop.Categories.SelectMany(k => k.Items).SelectMany(i => i.OptionGroups).SelectMany(g => g.Options);

    private static object? SetStatus<T>(IEnumerable<T> targets, BackendCall c, Action<T, string> set)
    {
        var list = targets.ToList();
        if (list.Count == 0) return new Fail("NOT_FOUND_SHOP_ITEM");
        list.ForEach(t => set(t, c["status"]));
        return null;
    }

    /// <summary>One page of rows as {content, slice}, from the page and size the call asks for.</summary>
    private static JObject Page<T>(IEnumerable<T> rows, BackendCall c)
    {
        int page = int.TryParse(c["page"], out var p) ? p : 0, size = int.TryParse(c["size"], out var s) && s > 0 ? s : 100;
        var all = rows.ToList();
        var content = all.Skip(page * size).Take(size).ToList();
        return new JObject
        {
            ["content"] = JArray.FromObject(content),
            ["slice"] = new JObject { ["currentPage"] = page, ["size"] = size, ["first"] = page == 0, ["last"] = (page + 1) * size >= all.Count, ["empty"] = content.Count == 0 },
        };
    }

    private static OrderSummary Summary(OrderDetailResponse o, BackendShop shop)
    {
        var json = JObject.FromObject(o);
        json["status"] = o.OrderStatus;
        json["userName"] = o.UserNickname;
        json["userContact"] = o.UserPhone;
        json["projectId"] = shop.ProjectId;
        return json.ToObject<OrderSummary>()!;
    }

    private object? Move(BackendCall c, params string[] actions)
    {
        if (OrderOf(c) is not { } o) return new Fail("NOT_FOUND_ORDER");
        if (!actions.Contains(c["action"])) return new Fail("INVALID_ORDER_ACTION");
        var note = c["reason"] is { Length: > 0 } reason ? $"{reason} {c["message"]}".Trim() : null;
        return Apply(o, c["action"], int.TryParse(c["readyTime"], out var t) ? t : null, note) ? null : new Fail("INVALID_ORDER_STATUS");
    }

    private static bool Apply(OrderDetailResponse o, string action, int? readyTime = null, string? note = null, DateTime? at = null)
    {
        var (from, to) = Moves[action];
        if (!from.Contains(o.OrderStatus)) return false;
        o.ReadyTime = readyTime ?? o.ReadyTime;
        o.OrderLogs.Add(new OrderLogDetail { OrderLogType = action, FromStatus = o.OrderStatus, ToStatus = to, UpdatedBy = action == "CUSTOMER_CANCEL" ? "CUSTOMER" : "AGENT", Note = note, CreatedAt = at ?? DateTime.Now });
        o.OrderStatus = to;
        return true;
    }

    /// <summary>A customer's order: {shopCode, items:[{shopItemId, qty, optionIds}], orderType?, orderSource?, paymentMethod?, userBarcode?, note?}.</summary>
    private object Place(JObject b, DateTime at, bool push)
    {
        if (_s.Shops.FirstOrDefault(s => s.Info.ShopCode == (string?)b["shopCode"]) is not { } shop) return new Fail("SHOP_NOT_AVAILABLE");
        var lines = new List<OrderLineDetail>();
        foreach (var l in b["items"] ?? new JArray())
        {
            if (shop.Categories.SelectMany(k => k.Items).FirstOrDefault(i => i.ShopItemId == (string?)l["shopItemId"]) is not { } item) return new Fail("NOT_FOUND_SHOP_ITEM");
            var options = (l["optionIds"]?.Values<string>() ?? Enumerable.Empty<string>()).Select(id => item.OptionGroups.SelectMany(g => g.Options).FirstOrDefault(o => o.OptionId == id)).ToList();
            if (item.Status != "ON_SALE" || options.Any(o => o?.Status != "ON_SALE")) return new Fail("INVALID_ITEM");
            int qty = (int?)l["qty"] ?? 1;
            var orderOptions = options.Select((o, i) => new OrderOptionDetail { DisplayId = i + 1, ShopOptionId = o!.OptionId, OptionName = o.Name, OptionPrice = o.SalePrice, Qty = qty, TotalAmount = o.SalePrice * qty }).ToList();
            lines.Add(new OrderLineDetail
            {
                DisplayId = lines.Count + 1, ShopItemId = item.ShopItemId, ItemName = item.ItemName, ThumbnailImageUrl = item.ThumbnailImageUrl ?? "", ItemPrice = item.SalePrice, Qty = qty,
                TotalPrice = item.SalePrice * qty, OrderOptions = orderOptions, OptionAmount = orderOptions.Sum(o => o.TotalAmount), TotalAmount = item.SalePrice * qty + orderOptions.Sum(o => o.TotalAmount),
            });
        }
        if (lines.Count == 0) return new Fail("INVALID_REQUEST");
        var user = _s.Members.FirstOrDefault(m => m.Profile.Barcode == (string?)b["userBarcode"])?.Profile;
        long shopOrderNo = _orders.Count(o => o.ShopCode == shop.Info.ShopCode) + 1;
        var order = new OrderDetailResponse
        {
            OrderNo = $"{at:yyMMdd}{++_seq:D6}", ShopId = shop.Info.ShopId, ShopCode = shop.Info.ShopCode, ShopName = shop.Info.Name, ShopOrderNo = shopOrderNo, DisplayOrderNo = shopOrderNo,
            PaymentMethod = (string?)b["paymentMethod"] ?? "CREDIT_CARD", OrderStatus = "NEW", PaymentStatus = "PAID", OrderType = (string?)b["orderType"] ?? "TAKE_OUT",
            OrderName = lines.Count == 1 ? lines[0].ItemName : $"{lines[0].ItemName} +{lines.Count - 1}", TotalAmount = lines.Sum(l => l.TotalAmount), PaymentAmount = lines.Sum(l => l.TotalAmount),
            OrderLines = lines, Note = (string?)b["note"], UserId = user?.Id ?? "", UserNickname = user?.Nickname ?? "", UserBarcode = user?.Barcode ?? "", UserPhone = user?.PhoneNumber ?? "",
            TotalQty = lines.Sum(l => l.Qty), CreatedAt = at, BizNum = shop.BizNum, OwnerName = shop.OwnerName, ShopAddress = $"{shop.Info.AddrRoad} {shop.Info.AddrDetail}".Trim(),
            OrderSource = (string?)b["orderSource"] ?? "FENTANIA_APPFIT",
            OrderLogs = { new OrderLogDetail { OrderLogType = "CREATED", FromStatus = "", ToStatus = "NEW", UpdatedBy = "CUSTOMER", CreatedAt = at } },
        };
        _orders.Add(order);
        if (push)
            foreach (var type in new[] { "ORDER_CREATED", "PAYMENT_COMPLETED" })
                Push(shop.Info.ShopCode, type, new OrderPayload { ShopCode = order.ShopCode, OrderNo = order.OrderNo, TotalAmount = order.TotalAmount });
        return order;
    }

    /// <summary>Sums the shop's orders created on the business date; cancelled ones count apart.</summary>
    private DailySalesClosingResponse SalesClosing(BackendShop shop, DateTime day)
    {
        var all = _orders.Where(o => o.ShopCode == shop.Info.ShopCode && o.CreatedAt.Date == day.Date).ToList();
        var sold = all.Where(o => o.OrderStatus != "CANCELLED").ToList();
        var cancelled = all.Except(sold).ToList();
        return new DailySalesClosingResponse
        {
            BusinessDate = day.ToString("yyyy-MM-dd"), BizNum = shop.BizNum, LastUpdatedAt = DateTime.Now,
            TotalSalesAmount = sold.Sum(o => o.PaymentAmount), TransactionCount = sold.Count, GrossSalesAmount = sold.Sum(o => o.TotalAmount), NetSalesAmount = sold.Sum(o => o.PaymentAmount),
            GrossTransactionCount = sold.Count, NetTransactionCount = sold.Count, CancellationCount = cancelled.Count, CancellationAmount = cancelled.Sum(o => o.PaymentAmount),
            DiscountCount = sold.Count(o => o.TotalDiscount > 0), DiscountAmount = sold.Sum(o => o.TotalDiscount),
            Payments = sold.GroupBy(o => o.PaymentMethod).Select(g => new DailySalesClosingPayment { PaymentMethod = g.Key, TransactionCount = g.Count(), Amount = g.Sum(o => o.PaymentAmount) }).ToList(),
            SalesChannels = sold.GroupBy(o => o.OrderSource ?? "").Select(g => new DailySalesClosingChannel { SalesChannel = g.Key, TransactionCount = g.Count(), Amount = g.Sum(o => o.PaymentAmount) }).ToList(),
        };
    }

    /// <summary>The member whose phone number or barcode is the decrypted userSearchNo (user_search_no for points).</summary>
    private BackendMember? FindMember(BackendCall c) => SearchNo(c) is { Length: > 0 } no ? _s.Members.FirstOrDefault(m => m.Profile.PhoneNumber == no || m.Profile.Barcode == no) : null;

    private static string SearchNo(BackendCall c)
    {
        try { return NorvovexUtil.Decrypt(c["userSearchNo"] is { Length: > 0 } camel ? camel : c["user_search_no"]); }
        catch { return ""; }
    }

    /// <summary>A stamp for an unknown mobile number registers it when the project allows unregistered membership stamps.</summary>
    private BackendMember? NewMember(BackendCall c)
    {
        var no = SearchNo(c);
        if (!PhoneNumberUtil.IsKoreanMobile(no) || _s.Projects.FirstOrDefault(p => p.ProjectId == c.Account!.ProjectId)?.FeatureToggle?.UnregisteredMembershipStamp != true) return null;
        var member = new BackendMember { Profile = new GetProfileResponse { Id = $"U{++_seq:D6}", PhoneNumber = no } };
        _s.Members.Add(member);
        return member;
    }

    private static int StampCount(BackendCall c) => (int?)c.Body["stampCount"] ?? c.Body["items"]?.Sum(i => (int?)i["quantity"] ?? 0) ?? 0;

    private object? UseCoupon(BackendCall c, Func<BackendCoupon, object> answer, bool validateOnly = false)
    {
        if (ShopOf(c) is null) return Denied;
        if (_s.Members.SelectMany(m => m.Coupons).FirstOrDefault(k => k.CouponNo == c["couponNo"]) is not { } coupon) return new Fail("NOT_FOUND_USER_COUPON");
        if (coupon.Status != "ISSUED") return new Fail("USED_COUPON");
        if (coupon.ExpiresAt <= DateTime.Now) return new Fail("EXPIRED_COUPON");
        if (!validateOnly) (coupon.Status, coupon.UsedAt) = ("USED", DateTime.Now);
        var result = answer(coupon);
        if (result is Fail) (coupon.Status, coupon.UsedAt) = ("ISSUED", null);
        return result;
    }

    /// <summary>The coupon's value taken off the items sent, capped at their total.</summary>
    private static object Discount<T>(BackendCall c, BackendCoupon coupon) where T : PostUseCouponResponse, new()
    {
        var total = c.Body["items"]?.Sum(i => (decimal?)i["price"] * ((int?)i["quantity"] ?? 1) ?? 0) ?? 0;
        if (total <= 0) return new Fail("INVALID_USER_COUPON_ITEM");
        return new T { ProjectId = c["projectId"], ShopCode = c["shopCode"], DiscountAmount = Math.Min(coupon.DiscountValue, total), DiscountTarget = coupon.DiscountTarget, DiscountMethod = coupon.DiscountMethod };
    }

    /// <summary>/ws: the handshake must carry the project's API key (encrypted), its id and one of its shops.</summary>
    private async Task Socket(HttpContext c, CancellationToken stopping)
    {
        var h = c.Request.Headers;
        var bearer = h.Authorization.ToString();
        bool KeyMatches(ProjectData p) { try { return bearer.StartsWith("Bearer ") && NorvovexUtil.Decrypt(bearer[7..]) == p.ApiKeyInfo!.ApiKey; } catch { return false; } }
        BackendShop? shop;
        lock (_s) shop = _s.Shops.FirstOrDefault(s => s.Info.ShopCode == h["X-Norvovex-ShopCode"] && s.ProjectId == h["X-Norvovex-ProjectId"] && _s.Projects.Any(p => p.ProjectId == s.ProjectId && KeyMatches(p)));
        if (!c.WebSockets.IsWebSocketRequest || shop == null) { c.Response.StatusCode = 401; return; }
        using var ws = await c.WebSockets.AcceptWebSocketAsync();
        var entry = (ws, shop.Info.ShopCode);
        lock (_sockets) _sockets.Add(entry);
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(c.RequestAborted, stopping);
        try
        {
            var buffer = new byte[8192];
            while ((await ws.ReceiveAsync(buffer, cts.Token)).MessageType != WebSocketMessageType.Close) { }
            await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }
        catch (Exception) { }
        finally { lock (_sockets) _sockets.Remove(entry); }
    }

    /// <summary>Sends a SocketMessage envelope to every socket of the shop, one send at a time.</summary>
    private void Push<T>(string shopCode, string eventType, T payload)
    {
        var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new SocketMessage<T> { EventId = Guid.NewGuid().ToString(), EventType = eventType, TimestampUnix = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Payload = payload }));
        List<WebSocket> targets;
        lock (_sockets) targets = _sockets.Where(s => s.ShopCode == shopCode).Select(s => s.Socket).ToList();
        _ = Task.Run(async () =>
        {
            await _send.WaitAsync();
            try { foreach (var ws in targets) try { await ws.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None); } catch (Exception) { } }
            finally { _send.Release(); }
        });
    }
}
