// Stand-in, not the real service: UPCloud, which receives each accepted order from
// PosService.SendOrderForUPCloudAsync (POST <stand-in>/upcloud/orders, PascalCase JSON, the tenant
// values as headers). It checks the tenant values and that the amounts add up, keeps what it accepts
// in memory (Received) and answers an UPCloudOrderResponse worked out from the request.
using Newtonsoft.Json;
using PosAgent.Models.UPCloud;

namespace PosAgent.Stubs;

public static class UPCloudStandIn
{
    /// <summary>Orders accepted so far, oldest first.</summary>
    public static readonly List<UPCloudOrderRequest> Received = new();

    private static readonly string[] TenantHeaders = { "ClientKey", "CompanyId", "StoreCode", "ServiceCode" };

    public static void Map(WebApplication app)
    {
        app.MapPost("/upcloud/orders", async (HttpRequest http) =>
        {
            var order = JsonConvert.DeserializeObject<UPCloudOrderRequest>(await new StreamReader(http.Body).ReadToEndAsync());
            string? fault = TenantHeaders.Where(h => string.IsNullOrEmpty(http.Headers[h])).Select(h => $"{h} missing").FirstOrDefault()
                ?? (order == null || order.OrderKey == "" ? "OrderKey missing"
                : order.ItemList.Count == 0 ? "ItemList empty"
                : order.ItemList.Sum(i => i.TotalAmount) != order.TotalAmount ? "ItemList total differs from TotalAmount"
                : order.TotalAmount - order.DiscountAmount != order.PaymentAmount ? "TotalAmount - DiscountAmount differs from PaymentAmount"
                : order.Amount + order.VAT != order.PaymentAmount ? "Amount + VAT differs from PaymentAmount"
                : order.PaymentList.Sum(p => p.PaymentAmount) != order.PaymentAmount ? "PaymentList total differs from PaymentAmount"
                : null);
            if (fault == null)
                lock (Received) Received.Add(order!);
            var answer = new UPCloudOrderResponse
            {
                ResultCode = fault == null ? 0 : -1,
                ResultMessage = fault ?? $"{order!.OrderKey}: {order.ItemList.Count} items, {order.PaymentAmount}",
            };
            return Results.Content(JsonConvert.SerializeObject(answer), "application/json", statusCode: fault == null ? 200 : 400);
        });
    }
}
