// Stand-in for the backend's data (part of the backend stand-in, BackendApi.cs): the shape of
// backend-seed.json and the in-memory state it fills.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PosAgent.Models.Coupon;
using PosAgent.Models.Item;
using PosAgent.Models.Point;
using PosAgent.Models.Project;
using PosAgent.Models.Shop;
using PosAgent.Models.Stamp;
using PosAgent.Models.User;

namespace PosAgent.Stubs;

public class BackendSeed
{
    public List<BackendAccount> Accounts { get; set; } = new();
    /// <summary>apiKeyInfo.apiKey holds the plain key; the API answers it encrypted.</summary>
    public List<ProjectData> Projects { get; set; } = new();
    public List<BackendShop> Shops { get; set; } = new();
    public List<BackendMember> Members { get; set; } = new();
    /// <summary>Orders placed as a customer would (see BackendApi.Place), plus daysAgo and the actions applied since.</summary>
    public List<JObject> Orders { get; set; } = new();
}

public class BackendAccount
{
    public string Id { get; set; } = "";
    public string Password { get; set; } = "";
    public string ProjectId { get; set; } = "";
}

public class BackendShop
{
    public string ProjectId { get; set; } = "";
    public GetShopResponse Info { get; set; } = new();
    public string? BizNum { get; set; }
    public string? OwnerName { get; set; }
    public List<ShopItemCategoryDto> Categories { get; set; } = new();
    public JObject Schedule { get; set; } = new();
}

public class BackendMember
{
    public GetProfileResponse Profile { get; set; } = new();
    public List<StampHistory> Stamps { get; set; } = new();
    public List<PointHistory> Points { get; set; } = new();
    public List<BackendCoupon> Coupons { get; set; } = new();
    /// <summary>Stamps issued less stamps used; cancelled ones do not count.</summary>
    public long StampCount => Stamps.Where(s => s.Status == "ISSUED").Sum(s => s.StampCount) - Stamps.Where(s => s.Status == "USED").Sum(s => s.StampCount);
    public long PointBalance => Points.Where(p => p.Status is "EARNED" or "USED").Sum(p => p.Amount);
}

public class BackendCoupon : CouponInfo
{
    public string CouponId { get; set; } = "";
    public string Status { get; set; } = "ISSUED";
    public DateTime? UsedAt { get; set; }
    [JsonIgnore]
    public CouponHistory History => new() { CouponId = CouponId, CouponNo = CouponNo, Title = CouponTitle, Status = Status, IssuedAt = IssuedAt, UsedAt = UsedAt };
}

/// <summary>One request: a value by name from the route, the query or the JSON body.</summary>
public class BackendCall(HttpContext http, JObject body)
{
    public HttpContext Http => http;
    public JObject Body => body;
    public BackendAccount? Account { get; set; }
    public string this[string key] => http.Request.RouteValues[key]?.ToString()
        ?? (http.Request.Query.TryGetValue(key, out var q) ? q.ToString() : body[key]?.ToString() ?? "");
}
