// Stand-in, not the real devices: the pickup locker (PickupHttpClient, PickupWebSocketClient) under
// /pickup/, the machine agent (MachineHttpClient) at /health, and through DeviceFirmwareFeed the
// firmware feed (FirmwareDownloader) under /firmware/. /standin/pickup/... play the locker's user.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PosAgent.Models.Machine;
using PosAgent.Models.Pickup;

namespace PosAgent.Stubs;

public static class DeviceStandIns
{
    public static void Map(WebApplication app)
    {
        var locker = new DeviceLocker();

        app.MapGet("/pickup/health", () => Json(new PickupHealthResponse
        {
            Ok = true,
            Version = locker.Version,
            VisionOk = locker.VisionOk,
            BeamOk = locker.BeamOk
        }));

        app.MapPost("/pickup/orders", async (HttpRequest req) =>
        {
            var order = JsonConvert.DeserializeObject<PickupRegisterRequest>(await new StreamReader(req.Body).ReadToEndAsync());
            if (string.IsNullOrEmpty(order?.OrderNo))
                return Json(new { ok = false, error = "missing_order_no" }, 400);
            // Registering the same number again replaces the order (the program re-registers to recover).
            locker.Orders[order.OrderNo] = new DeviceLockerOrder(order, "registered");
            return Json(new { ok = true, orderNo = order.OrderNo });
        });

        app.MapPost("/pickup/orders/{orderNo}/cancel", (string orderNo) =>
            locker.Move(orderNo, "cancelled", null, null));
        app.MapPost("/pickup/orders/{orderNo}/complete", (string orderNo, string? by) =>
            locker.Move(orderNo, "completed", "pickup.completed", o => new PickupCompletedEvent { OrderNo = orderNo, By = by ?? "manual" }));

        app.MapGet("/pickup/orders/active", () => Json(locker.Orders.Values
            .Where(o => o.Status is "registered" or "ready")
            .Select(o => new { orderNo = o.Order.OrderNo, itemCount = o.Order.Items.Count, items = o.Order.Items, registeredAt = o.Order.RegisteredAt, status = o.Status })));

        // The locker's user: every item of an order scanned in, the order taken out, or the pickup given up.
        app.MapPost("/standin/pickup/orders/{orderNo}/scanned", (string orderNo) =>
            locker.Move(orderNo, "ready", "pickup.ready", o => new PickupReadyEvent { OrderNo = orderNo, ScannedItems = o.Items.Count }));
        app.MapPost("/standin/pickup/orders/{orderNo}/taken", (string orderNo) =>
            locker.Move(orderNo, "completed", "pickup.completed", o => new PickupCompletedEvent { OrderNo = orderNo, By = "customer" }));
        app.MapPost("/standin/pickup/orders/{orderNo}/aborted", (string orderNo, string? reason) =>
            locker.Move(orderNo, "aborted", "pickup.aborted", o => new PickupAbortedEvent { OrderNo = orderNo, Reason = reason ?? "timeout" }));

        app.Map("/pickup/events", async (HttpContext ctx) =>
        {
            if (!ctx.WebSockets.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = 400;
                return;
            }
            using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
            locker.Sockets[ws] = true;
            var buffer = new byte[4096];
            try
            {
                // The client's pings need no answer; this only waits for its close.
                while ((await ws.ReceiveAsync(buffer, ctx.RequestAborted)).MessageType != WebSocketMessageType.Close) { }
                await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default);
            }
            catch (Exception ex) when (ex is WebSocketException or OperationCanceledException) { }
            finally { locker.Sockets.TryRemove(ws, out _); }
        });

        app.MapPost("/pickup/firmware/upload", async (HttpRequest req) =>
        {
            var form = await req.ReadFormAsync();
            var file = form.Files["file"];
            if (file == null)
                return Json(new FirmwareUploadResponse { Ok = false, Error = "missing_file", Message = "no file part" }, 400);
            using var stream = file.OpenReadStream();
            string actual = Convert.ToHexStringLower(await SHA256.HashDataAsync(stream));
            if (!string.Equals(actual, form["sha256"].ToString().Trim(), StringComparison.OrdinalIgnoreCase))
                return Json(new FirmwareUploadResponse { Ok = false, Error = "sha256_mismatch", Message = "sha256 of the file is " + actual }, 400);
            string target = form["targetVersion"].ToString();
            locker.Firmware = new FirmwareStatusResponse { Status = "in_progress", Progress = 0, TargetVersion = target };
            _ = locker.ApplyAsync(target);
            return Json(new FirmwareUploadResponse { Ok = true, Message = "applying " + target });
        });
        app.MapGet("/pickup/firmware/status", () => Json(locker.Firmware));
        app.MapGet("/pickup/firmware/info", () => Json(new { version = locker.Version, status = locker.Firmware.Status }));

        app.MapGet("/health", () =>
        {
            double now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
            return Json(new MachineHealthResponse
            {
                Ok = true,
                OcrOk = true,
                CameraOk = true,
                LastFrameTs = now,
                LastUploadOk = null,
                UploadEnabled = false,
                Version = "1.0.0"
            });
        });

        DeviceFirmwareFeed.Map(app);
    }

    internal static IResult Json(object body, int status = 200) =>
        Results.Content(JsonConvert.SerializeObject(body), "application/json", Encoding.UTF8, status);
}

internal record DeviceLockerOrder(PickupRegisterRequest Order, string Status);

/// <summary>The locker's state: its version and sensors, its orders, the firmware being applied, the open event sockets.</summary>
internal class DeviceLocker
{
    public string Version = "1.1.0";
    public bool VisionOk = true;
    public bool BeamOk = true;
    public FirmwareStatusResponse Firmware = new() { Status = "idle" };
    public readonly ConcurrentDictionary<string, DeviceLockerOrder> Orders = new();
    public readonly ConcurrentDictionary<WebSocket, bool> Sockets = new();
    private readonly SemaphoreSlim _sending = new(1, 1);

    /// <summary>Moves an order that is still active to status and pushes the event, if any; 404 otherwise.</summary>
    public async Task<IResult> Move(string orderNo, string status, string? type, Func<PickupRegisterRequest, object>? payload)
    {
        if (!Orders.TryGetValue(orderNo, out var order) || order.Status is not ("registered" or "ready"))
            return DeviceStandIns.Json(new { ok = false, error = "order_not_active" }, 404);
        Orders[orderNo] = order with { Status = status };
        if (type != null)
            await PushAsync(type, payload!(order.Order));
        return DeviceStandIns.Json(new { ok = true, orderNo, status });
    }

    /// <summary>Sends a flat event, {"type": type, ...payload fields}, to every open socket.</summary>
    public async Task PushAsync(string type, object payload)
    {
        var message = JObject.FromObject(payload);
        message.AddFirst(new JProperty("type", type));
        var bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
        await _sending.WaitAsync();
        try
        {
            foreach (var ws in Sockets.Keys.Where(s => s.State == WebSocketState.Open))
                await ws.SendAsync(bytes, WebSocketMessageType.Text, true, default);
        }
        finally { _sending.Release(); }
    }

    /// <summary>
    /// Applying takes a moment: in_progress, then restarting (kept until the next upload, so a poller
    /// sees it), then the new version answers health.
    /// </summary>
    public async Task ApplyAsync(string target)
    {
        await Task.Delay(300);
        Firmware = new FirmwareStatusResponse { Status = "in_progress", Progress = 50, TargetVersion = target };
        await Task.Delay(300);
        Firmware = new FirmwareStatusResponse { Status = "restarting", Progress = 100, TargetVersion = target };
        await Task.Delay(300);
        Version = target;
    }
}
