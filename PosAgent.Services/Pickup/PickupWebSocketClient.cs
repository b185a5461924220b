using System;
using System.IO;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PosAgent.Core.Utils;

namespace PosAgent.Services.Pickup;

/// <summary>
/// Pickup 이벤트(Push)를 수신하는 WebSocket 클라이언트.
/// </summary>
public class PickupWebSocketClient : IPickupWebSocketClient, IDisposable
{
    /// <summary>
    /// Replaced on every connection attempt; the receive loop, ping timer and close path all read
    /// this field rather than holding their own copy.
    /// </summary>
    private ClientWebSocket? _client;
    /// <summary>
    /// Cancelling this stops the receive loop and any pending ConnectAsync; ConnectAsync swaps in a
    /// fresh source so a connection can be reopened after CloseAsync.
    /// </summary>
    private CancellationTokenSource _cts = new();
    private Timer? _keepAliveTimer;
    private readonly TimeSpan _keepAliveInterval = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Counts consecutive failed attempts; reset to zero on a successful open so the backoff
    /// restarts at one second.
    /// </summary>
    private int _retryCount = 0;
    /// <summary>1 while a retry waits for its delay, so a second report of the same drop adds none.</summary>
    private int _retryPending;
    private const int BaseReconnectDelayMs = 1000;
    private const int MaxReconnectDelayMs = 30000;
    /// <summary>
    /// Set by CloseAsync to suppress the reconnect that HandleDisconnection would otherwise
    /// schedule; ConnectAsync clears it to allow reconnecting again.
    /// </summary>
    private bool _isClosing = false;
    private readonly string _userAgent;

    /// <summary>
    /// WebSocket 연결이 열려 있는지 여부를 반환하는 프로퍼티.
    /// </summary>
    public bool IsOpen => _client?.State == WebSocketState.Open;

    /// <summary>
    /// WebSocket 서버 URL 프로퍼티 (ws:// 또는 wss:// 스킴).
    /// </summary>
    public string WebSocketUrl { get; set; } = string.Empty;

    /// <summary>
    /// Pickup 이벤트 메시지가 수신될 때 발생하는 이벤트.
    /// 메시지는 JSON 문자열입니다.
    /// </summary>
    public event Action<string>? MessageReceived;

    /// <summary>
    /// WebSocket 연결이 성공했을 때 발생하는 이벤트
    /// </summary>
    public event Action? Connected;

    /// <summary>
    /// WebSocket 연결이 끊어졌을 때 발생하는 이벤트
    /// </summary>
    public event Action? Disconnected;

    /// <summary>
    /// 어셈블리 이름/버전과 OS 버전으로 User-Agent 를 구성하는 생성자.
    /// </summary>
    public PickupWebSocketClient()
    {
        // The User-Agent is built once here and sent on every handshake, falling back to
        // "PosAgent" and "Unknown" when the assembly name or version is null.
        var assemblyName = Assembly.GetExecutingAssembly().GetName();
        var appName = assemblyName.Name ?? "PosAgent";
        var appVersion = assemblyName.Version?.ToString() ?? "Unknown";
        var osVersion = Environment.OSVersion.VersionString;
        _userAgent = $"{appName}/{appVersion} ({osVersion})";
    }

    /// <summary>
    /// Pickup WebSocket 연결을 초기화하고 수신 루프를 시작하는 메서드.
    /// </summary>
    public async Task ConnectAsync()
    {
        // Cleared before the early returns so that calling ConnectAsync after CloseAsync
        // re-enables automatic reconnection.
        _isClosing = false;
        if (_client?.State == WebSocketState.Open)
        {
            Logger.WriteLog("[PickupWS] 이미 연결되어 있습니다.", nameof(ConnectAsync));
            return;
        }

        // WebSocketUrl이 미설정이면 접속 시도하지 않는다.
        if (string.IsNullOrEmpty(WebSocketUrl))
        {
            Logger.WriteLog("[PickupWS] WebSocketUrl 미설정 — 연결 건너뜀.", nameof(ConnectAsync));
            return;
        }

        // A source cancelled by an earlier CloseAsync would make the next connect and receive fail
        // at once, so a new one is created here.
        _cts = new CancellationTokenSource();
        await AttemptConnectionAsync();
    }

    /// <summary>
    /// 실질적으로 WebSocket 연결을 시도하는 내부 메서드.
    /// </summary>
    private async Task AttemptConnectionAsync()
    {
        try
        {
            // A ClientWebSocket cannot be reconnected after a failure or close, so each attempt
            // starts with a new instance, and the previous one is disposed.
            _client?.Dispose();
            _client = new ClientWebSocket();
            _client.Options.SetRequestHeader("User-Agent", _userAgent);

            Logger.WriteLog($"[PickupWS] 연결 중... {WebSocketUrl}", nameof(AttemptConnectionAsync));
            await _client.ConnectAsync(new Uri(WebSocketUrl), _cts.Token);
            
            if (_client.State == WebSocketState.Open)
            {
                Logger.WriteLog("[PickupWS] 연결 성공.", nameof(AttemptConnectionAsync));
                _retryCount = 0;
                Connected?.Invoke();

                // Keep-Alive 타이머 시작
                StartKeepAlive();

                // 메시지 수신 무한 루프를 별도 태스크로 시작
                _ = Task.Run(() => ReceiveLoopAsync(_cts.Token));
            }
            else
            {
                Logger.WriteLog($"[PickupWS] 연결 실패. 상태: {_client.State}", nameof(AttemptConnectionAsync));
                // Any failed attempt, thrown or not, goes through HandleDisconnection, which both
                // raises Disconnected and schedules the next retry.
                HandleDisconnection();
            }
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[PickupWS] 연결 시도 실패: {ex.Message}", nameof(AttemptConnectionAsync));
            HandleDisconnection();
        }
    }

    /// <summary>
    /// 서버로부터 메시지를 수신하는 무한 루프 메서드.
    /// </summary>
    private async Task ReceiveLoopAsync(CancellationToken token)
    {
        // Messages larger than 8 KB arrive in several frames; they are collected in the
        // MemoryStream until EndOfMessage, so the buffer size does not limit the message size.
        var buffer = new ArraySegment<byte>(new byte[8192]);

        while (!token.IsCancellationRequested && _client?.State == WebSocketState.Open)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await _client.ReceiveAsync(buffer, token);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            // The close handshake is answered before reconnecting; it uses no
                            // token so that a cancelled _cts cannot abort the reply.
                            await _client.CloseAsync(WebSocketCloseStatus.NormalClosure, "서버가 연결 종료를 요청했습니다.", CancellationToken.None);
                            HandleDisconnection();
                            return;
                        }
                        ms.Write(buffer.Array!, buffer.Offset, result.Count);
                    } while (!result.EndOfMessage);

                    // The text is decoded only after the whole message has been assembled, so a
                    // multi-byte UTF-8 character split across frames is decoded correctly.
                    var message = Encoding.UTF8.GetString(ms.ToArray());
                    // This runs on the receive task; a handler that throws is logged, and the loop
                    // goes on receiving.
                    try
                    {
                        MessageReceived?.Invoke(message);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog($"[PickupWS] 메시지 처리 중 예외: {ex.Message}", nameof(ReceiveLoopAsync));
                    }
                }
            }
            catch (WebSocketException wsEx) when (wsEx.WebSocketErrorCode == WebSocketError.ConnectionClosedPrematurely)
            {
                Logger.WriteLog("[PickupWS] 연결이 비정상적으로 종료되었습니다.", nameof(ReceiveLoopAsync));
                HandleDisconnection();
                return;
            }
            catch (Exception ex)
            {
                Logger.WriteLog($"[PickupWS] 메시지 수신 중 오류 발생: {ex.Message}", nameof(ReceiveLoopAsync));
                HandleDisconnection();
                return;
            }
        }
    }

    /// <summary>
    /// 주기적인 핑(Keep-Alive) 타이머를 시작하는 메서드.
    /// </summary>
    private void StartKeepAlive()
    {
        _keepAliveTimer?.Dispose();
        // The first ping goes out one full interval (30 s) after connecting. Earlier timers are
        // disposed first so that only one ever runs.
        _keepAliveTimer = new Timer(async _ => await SendPingAsync(), null, _keepAliveInterval, _keepAliveInterval);
    }

    /// <summary>
    /// Keep-Alive 타이머를 정지시키는 메서드.
    /// </summary>
    private void StopKeepAlive()
    {
        _keepAliveTimer?.Dispose();
        _keepAliveTimer = null;
    }

    /// <summary>
    /// 서버로 핑 메시지를 보내 연결 상태를 유지하는 메서드.
    /// </summary>
    private async Task SendPingAsync()
    {
        // Skips quietly while not open, so pings that fire during a reconnect do not start a
        // second retry.
        if (_client?.State != WebSocketState.Open)
        {
            return;
        }

        try
        {
            var pingMessage = JsonConvert.SerializeObject(new
            {
                type = "ping",
                timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            });
            var buffer = Encoding.UTF8.GetBytes(pingMessage);
            var segment = new ArraySegment<byte>(buffer);

            // A 5-second limit keeps a stalled send from blocking the timer callback; a timeout
            // counts as a disconnect.
            using var sendCts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            await _client.SendAsync(segment, WebSocketMessageType.Text, true, sendCts.Token);
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[PickupWS] Ping 전송 실패: {ex.Message}", nameof(SendPingAsync));
            // The receive loop and the ping can both fail on the same drop, and each calls
            // HandleDisconnection; RetryConnectionAsync runs only one of their retries.
            HandleDisconnection();
        }
    }

    /// <summary>
    /// 연결 해제 시 호출되는 핸들러. 재연결을 유도.
    /// </summary>
    private void HandleDisconnection()
    {
        if (_isClosing)
        {
            return;
        }

        StopKeepAlive();
        Disconnected?.Invoke();
        _ = RetryConnectionAsync();
    }

    /// <summary>
    /// 재연결을 수행하는 메서드 (Exponential Backoff 적용).
    /// </summary>
    private async Task RetryConnectionAsync()
    {
        // An earlier overlapping retry may already have connected, or still be waiting; in either
        // case this one does nothing.
        if (_client?.State == WebSocketState.Open || Interlocked.Exchange(ref _retryPending, 1) == 1)
        {
            return;
        }

        _retryCount++;
        // The exponent is capped at 20 so that Math.Pow stays bounded. Delays run 1 s, 2 s, 4 s, 8
        // s, 16 s and then stay at 30 s from the sixth attempt on.
        var cappedRetry = Math.Min(_retryCount - 1, 20);
        var delayMs = Math.Min(BaseReconnectDelayMs * Math.Pow(2, cappedRetry), MaxReconnectDelayMs);
        var delay = TimeSpan.FromMilliseconds(delayMs);

        Logger.WriteLog($"[PickupWS] {delay.TotalSeconds}초 후 재연결을 시도합니다... (시도 {_retryCount})", nameof(RetryConnectionAsync));
        await Task.Delay(delay);
        // Cleared before the attempt, whose own failure schedules the next retry.
        Interlocked.Exchange(ref _retryPending, 0);

        // Checked again after the wait because CloseAsync may have been called, or another
        // attempt may have connected, during the delay.
        if (!_isClosing && _client?.State != WebSocketState.Open)
        {
            await AttemptConnectionAsync();
        }
    }

    /// <summary>
    /// WebSocket 연결을 정상적으로 종료하는 메서드.
    /// </summary>
    public async Task CloseAsync()
    {
        _isClosing = true;
        // Cancelling first ends the receive loop and any pending connect before the close
        // handshake.
        _cts.Cancel();
        StopKeepAlive();

        if (_client?.State == WebSocketState.Open)
        {
            try
            {
                await _client.CloseAsync(WebSocketCloseStatus.NormalClosure, "클라이언트가 연결을 종료했습니다.", CancellationToken.None);
            }
            catch (Exception ex)
            {
                Logger.WriteLog($"[PickupWS] 종료 중 예외: {ex.Message}", nameof(CloseAsync));
            }
        }

        // Raised even when the socket was not open, so subscribers always see a disconnect after
        // CloseAsync.
        Disconnected?.Invoke();
    }

    /// <summary>
    /// 리소스를 정리하는 메서드
    /// </summary>
    public void Dispose()
    {
        // CloseAsync is skipped if it has already run; otherwise it blocks synchronously until the
        // close completes.
        if (!_isClosing)
        {
            CloseAsync().Wait();
        }

        _client?.Dispose();
        _cts.Dispose();
        _keepAliveTimer?.Dispose();
    }
}
