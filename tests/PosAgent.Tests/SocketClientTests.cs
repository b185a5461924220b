/*
 * Runs the app's three socket clients against peers on loopback. Peer is a small ASP.NET Core app
 * that accepts a WebSocket on /ws and hands it to the test through a TaskCompletionSource. It
 * sends two messages in step with the client's counter and records in Ended whether the client
 * left with a close frame or by aborting. The TCP test uses a TcpListener to split messages across
 * writes and check line framing, then reconnects after Close and reads back what SendJsonAsync
 * writes.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using PosAgent.Services.Pickup;
using PosAgent.Services.Socket;
using Xunit;

namespace PosAgent.Tests;

/// <summary>The socket clients against a peer on loopback, with a subscriber that throws on every message.</summary>
public class SocketClientTests
{
    /// <summary>A WebSocket server on a free loopback port: sends what the test gives it, and tells how its client left.</summary>
    private sealed class Peer : IAsyncDisposable
    {
        private readonly WebApplication _app;
        /// <summary>
        /// Completes when the first client connects, so SendTwoAsync can wait for it.
        /// </summary>
        private readonly TaskCompletionSource<WebSocket> _socket = new();
        /// <summary>
        /// Set to "close frame" or "aborted".
        /// </summary>
        public readonly TaskCompletionSource<string> Ended = new();
        public string Url { get; }

        public Peer()
        {
            Url = $"ws://127.0.0.1:{TestPorts.Free()}/ws";
            var builder = WebApplication.CreateBuilder();
            // Kestrel listens over http on the same host and port; the ws path is mapped below.
            builder.WebHost.UseUrls(Url.Replace("ws://", "http://").Replace("/ws", ""));
            _app = builder.Build();
            _app.UseWebSockets();
            _app.Map("/ws", async (HttpContext c) =>
            {
                using var ws = await c.WebSockets.AcceptWebSocketAsync();
                _socket.TrySetResult(ws);
                try
                {
                    // Reads until a close frame arrives. An abort throws out of ReceiveAsync into
                    // the catch.
                    while ((await ws.ReceiveAsync(new byte[4096], default)).MessageType != WebSocketMessageType.Close) { }
                    Ended.TrySetResult("close frame");
                    // Answers the close, so the client's close handshake can complete.
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", default);
                }
                catch (Exception) { Ended.TrySetResult("aborted"); }
            });
        }

        public Task StartAsync() => _app.StartAsync();

        /// <summary>Sends two messages, each once the client's subscriber has counted the one before.</summary>
        public async Task SendTwoAsync(Func<int> received)
        {
            var ws = await _socket.Task.WaitAsync(TimeSpan.FromSeconds(5));
            foreach (var (message, count) in new[] { ("one", 1), ("two", 2) })
            {
                await ws.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, default);
                // Waiting for the count before the next send proves the client kept receiving
                // after its subscriber threw.
                await AppServices.Until(() => received() == count);
            }
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }

    [Fact]
    public async Task NotificationSocketOutlivesAThrowingSubscriberAndClosesWithACloseFrame()
    {
        await using var peer = new Peer();
        await peer.StartAsync();
        var socket = new WebSocketClientService { WebSocketUrl = peer.Url };
        int connected = 0, disconnected = 0, received = 0;
        socket.Connected += () => connected++;
        socket.Disconnected += () => disconnected++;
        // The subscriber throws on every message.
        socket.MessageReceived += _ => { received++; throw new InvalidOperationException(); };
        await socket.ConnectAsync();

        await peer.SendTwoAsync(() => received);
        await socket.CloseAsync();

        Assert.Equal((1, 1), (connected, disconnected)); // the one Disconnected is the close's
        // The client leaves with a proper close frame, not an abort.
        Assert.Equal("close frame", await peer.Ended.Task.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task LockerSocketOutlivesAThrowingSubscriber()
    {
        await using var peer = new Peer();
        await peer.StartAsync();
        var socket = new PickupWebSocketClient { WebSocketUrl = peer.Url };
        int disconnected = 0, received = 0;
        socket.Disconnected += () => disconnected++;
        socket.MessageReceived += _ => { received++; throw new InvalidOperationException(); };
        await socket.ConnectAsync();

        await peer.SendTwoAsync(() => received);

        // The throwing subscriber caused no disconnect.
        Assert.Equal(0, disconnected);
        await socket.CloseAsync();
    }

    [Fact]
    public async Task TcpClientRaisesOneEventALineAndReconnectsRightAfterClose()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Port 0 gets a free port from the system, which is then read back from LocalEndpoint.
        var client = new SocketClientService { HostUrl = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString() };
        var received = new List<string>();
        client.MessageReceived += m => { lock (received) received.Add(m); };
        try
        {
            // The accept starts before the client connects, so the connection is picked up.
            var accepted = listener.AcceptTcpClientAsync();
            Assert.True(await client.ConnectAsync());
            using var server = await accepted;
            // two lines and a half in one write, the rest, in the middle of a Korean character, in the next
            var bytes = Encoding.UTF8.GetBytes("{\"a\":1}\n{\"b\":2}\n{\"c\":\"가나\"}\n");
            // Holding back the last 4 bytes splits 나's three bytes two and one, leaving the quote,
            // brace and newline for the second write.
            await server.GetStream().WriteAsync(bytes.AsMemory(0, bytes.Length - 4));
            // Gives the client time to read the first part on its own.
            await Task.Delay(100);
            await server.GetStream().WriteAsync(bytes.AsMemory(bytes.Length - 4));
            await AppServices.Until(() => { lock (received) return received.Count == 3; });
            // Each line raises one event with its newline removed, and the split character arrives
            // whole.
            Assert.Equal(new[] { "{\"a\":1}", "{\"b\":2}", "{\"c\":\"가나\"}" }, received);

            // A new accept starts before Close, ready for the reconnect.
            accepted = listener.AcceptTcpClientAsync();
            client.Close();
            Assert.True(await client.ConnectAsync());
            using var again = await accepted;
            await Task.Delay(100); // the first connection's receive loop has ended by now
            // Sent on the second connection, so it must reach the new socket and not the closed
            // one.
            Assert.True(await client.SendJsonAsync(new { type = "1003" }));
            var line = new byte[64];
            // The object arrives as one JSON line ended by a newline.
            Assert.Equal("{\"type\":\"1003\"}\n", Encoding.UTF8.GetString(line, 0, await again.GetStream().ReadAsync(line)));
        }
        finally
        {
            client.Dispose();
            listener.Stop();
        }
    }
}
