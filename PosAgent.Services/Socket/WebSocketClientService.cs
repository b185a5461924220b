/*
 * Keeps one authenticated WebSocket connection open and re-establishes it after drops.
 * ConnectAsync makes one attempt and, if it fails, hands over to a single background reconnect
 * loop. A successful attempt swaps the new socket into _client and starts a receive loop bound to
 * that socket, plus a 30-second ping timer. Drops seen by the receive loop or by a failed ping go
 * through HandleDisconnection, which detaches only the current socket and starts the reconnect
 * loop. CloseAsync sets _isClosing and cancels _cts so the loops wind down, then performs the
 * close handshake; ConnectAsync is allowed again once that close has finished.
 */
using Newtonsoft.Json;
using PosAgent.Core.Utils;
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PosAgent.Services.Socket
{
    public class WebSocketClientService : IDisposable
    {
        private ClientWebSocket? _client;
        private CancellationTokenSource _cts = new();
        /// <summary>
        /// Held for the whole of each connection attempt and for CloseCoreAsync's removal of the
        /// socket, so only one of them replaces or clears _client at a time.
        /// </summary>
        private readonly SemaphoreSlim _connectionSemaphore = new(1, 1);
        /// <summary>
        /// The running reconnect loop, or null; read and written only under _reconnectSync so at
        /// most one loop runs.
        /// </summary>
        private Task? _reconnectTask;
        private readonly object _reconnectSync = new();
        private readonly object _closeSync = new();
        /// <summary>
        /// Shared close task, set by CloseAsync and cleared by PrepareForConnect once it has
        /// completed.
        /// </summary>
        private Task? _closeTask;
        /// <summary>
        /// 0 or 1, swapped with Interlocked: 1 once Disconnected has been raised for the current
        /// outage, reset to 0 by a successful connect.
        /// </summary>
        private int _disconnectedEventRaised;
        /// <summary>
        /// Set to 1 by the first Dispose call; later Dispose calls and ConnectAsync check it.
        /// </summary>
        private int _disposed;

        // 잠깐 끊겼을 때는 빠르게 붙고, 오래 끊기면 서버 부담을 줄이기 위해 30초 간격으로 대기함
        private const int FastRetryLimit = 5;
        /// <summary>
        /// Fast-phase delays double from this base: 1, 2, 4, 8 and 16 seconds for attempts 1 to 5.
        /// </summary>
        private const int BaseReconnectDelayMs = 1000;
        private static readonly TimeSpan PersistentReconnectDelay = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Bound on waiting for the server's answer to a close frame before the socket is aborted.
        /// </summary>
        private static readonly TimeSpan CloseHandshakeTimeout = TimeSpan.FromSeconds(5);

        // 연결이 살아있는지 주기적으로 확인하는 타이머
        private System.Threading.Timer? _keepAliveTimer;
        private readonly TimeSpan _keepAliveInterval = TimeSpan.FromSeconds(30);
        /// <summary>
        /// True from the start of a close until the next ConnectAsync; HandleDisconnection,
        /// connection attempts and the reconnect restart check all back off while it is set.
        /// </summary>
        private volatile bool _isClosing;
        
        /// <summary>
        /// Read on every attempt, as are the header properties below, so a change takes effect at
        /// the next reconnect.
        /// </summary>
        public string WebSocketUrl { get; set; } = Core.App.AppConfig.WebSocketUrl;
        public string ProjectId { get; set; } = string.Empty;
        public string ShopCode { get; set; } = string.Empty;
        public string EncryptedApiKey { get; set; } = string.Empty;

        private readonly string _userAgent;

        /// <summary>
        /// 수신 이벤트 (외부에서 구독해 처리)
        /// </summary>
        public event Action<string>? MessageReceived;  // null 허용
        public event Action? Connected;
        /// <summary>
        /// Raised once per outage through NotifyDisconnectedOnce, and again when CloseCoreAsync
        /// finishes a close.
        /// </summary>
        public event Action? Disconnected;

        /// <summary>
        /// 생성자
        /// </summary>
        public WebSocketClientService()
        {
            var appName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name ?? "PosAgent";
            var appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "Unknown";
            var osInfo = System.Environment.OSVersion.VersionString;
            // Sent as the User-Agent header on every attempt, in the form name/version (OS version
            // string); a missing name or version falls back to fixed text.
            _userAgent = $"{appName}/{appVersion} ({osInfo})";
        }

        /// <summary>
        /// 연결 시도
        /// </summary>
        public async Task ConnectAsync()
        {
            // Throws if disposed or if a close is still running; otherwise clears the closing
            // state left by a finished close.
            PrepareForConnect();

            if (_client?.State == WebSocketState.Open)
            {
                Logger.WriteLog("[WebSocket] 이미 연결되어 있습니다.");
                return;
            }

            // After a close, _cts is cancelled; reusing it would make the attempt and any
            // reconnect loop stop at once.
            RenewCancellationTokenSourceIfNeeded();

            // A failed first attempt still returns normally: the caller learns of the outage
            // through Disconnected, and retries go on in the background.
            if (await AttemptConnectionAsync(_cts.Token))
                return;

            NotifyDisconnectedOnce();
            StartReconnectLoop();
        }

        /// <summary>
        /// 단발 연결 시도
        /// </summary>
        /// <param name="token">외부 종료 요청 토큰</param>
        /// <returns>연결 성공 여부</returns>
        private async Task<bool> AttemptConnectionAsync(CancellationToken token)
        {
            ClientWebSocket? candidate = null;
            bool semaphoreEntered = false;

            try
            {
                // The wait uses the service's token, so a close cancels attempts queued behind
                // another one.
                await _connectionSemaphore.WaitAsync(token);
                semaphoreEntered = true;

                // Rechecked after acquiring the semaphore, because a close may have started while
                // this attempt waited.
                if (_isClosing || token.IsCancellationRequested)
                    return false;

                // Another attempt that held the semaphore first may already have connected; no
                // second socket is made.
                if (_client?.State == WebSocketState.Open)
                    return true;

                // A fresh socket for each attempt, since a ClientWebSocket cannot be connected a
                // second time.
                candidate = new ClientWebSocket();
                candidate.Options.SetRequestHeader("User-Agent", _userAgent);
                candidate.Options.SetRequestHeader("Authorization", "Bearer " + EncryptedApiKey);
                candidate.Options.SetRequestHeader("X-Norvovex-ProjectId", ProjectId);
                candidate.Options.SetRequestHeader("X-Norvovex-ShopCode", ShopCode);

                Logger.WriteLog("[WebSocket] 연결 중... " + WebSocketUrl);
                await candidate.ConnectAsync(new Uri(WebSocketUrl), token);

                if (candidate.State == WebSocketState.Open)
                {
                    var connectedClient = candidate;
                    // Cleared so the finally block does not dispose the socket that is now
                    // current.
                    candidate = null;

                    // The previous socket, if any, is swapped out and disposed; its receive loop
                    // then fails, and its HandleDisconnection call is ignored because that socket
                    // is no longer _client.
                    var oldClient = Interlocked.Exchange(ref _client, connectedClient);
                    oldClient?.Dispose();

                    Logger.WriteLog("[WebSocket] 연결 성공.");
                    // Re-arms Disconnected so the next outage is reported.
                    Interlocked.Exchange(ref _disconnectedEventRaised, 0);
                    InvokeEventSafely(Connected, nameof(Connected));
                    StartKeepAlive();
                    // The loop is bound to this socket instance, which HandleDisconnection later
                    // compares against _client.
                    _ = Task.Run(() => ReceiveLoopAsync(connectedClient, token));
                    return true;
                }

                Logger.WriteLog($"[WebSocket] 연결 실패. 상태: {candidate.State}");
                return false;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Only cancellation by this service's own token is quiet; any other cancellation
                // falls to the general catch and is logged.
                return false;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("[WebSocket] 연결 시도 실패: " + ex.Message);
                return false;
            }
            finally
            {
                // Disposes a socket that did not open or was left by an exception; after success
                // candidate is null and nothing happens.
                candidate?.Dispose();

                // Released only if WaitAsync succeeded; a cancelled wait never acquired the
                // semaphore.
                if (semaphoreEntered)
                    _connectionSemaphore.Release();
            }
        }

        /// <summary>
        /// 데이터 수신 루프
        /// </summary>
        /// <param name="client">수신 대상 WebSocket 클라이언트</param>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task ReceiveLoopAsync(ClientWebSocket client, CancellationToken token)
        {
            // Messages larger than 8 KB arrive over several reads, each appended to the
            // MemoryStream until EndOfMessage.
            var buffer = new ArraySegment<byte>(new byte[8192]); // 버퍼 크기를 8KB로 확장

            // Ends when a close cancels the token or the socket leaves the Open state.
            while (!token.IsCancellationRequested && client.State == WebSocketState.Open)
            {
                try
                {
                    using var ms = new System.IO.MemoryStream();
                    WebSocketReceiveResult result;

                    do
                    {
                        // No token: cancelling a pending receive aborts the socket before CloseAsync
                        // can send its close frame. Closing or aborting the socket ends this read.
                        result = await client.ReceiveAsync(buffer, CancellationToken.None);

                        // The server closed: the close frame is answered, then the socket is
                        // treated as dropped, which starts reconnecting unless a close is under
                        // way.
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            await CloseClientSafelyAsync(client, "서버가 연결 종료를 요청했습니다.");
                            HandleDisconnection(client);
                            return;
                        }

                        // Only the bytes this read filled, result.Count, are copied from the
                        // shared buffer.
                        ms.Write(buffer.Array!, buffer.Offset, result.Count);
                    }
                    while (!result.EndOfMessage);

                    // 누적된 바이트 배열을 문자열로 변환 후 이벤트 발행
                    var message = Encoding.UTF8.GetString(ms.ToArray());
                    // A subscriber that throws is logged; the connection stays as it is.
                    try
                    {
                        MessageReceived?.Invoke(message);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog($"[WebSocket] {nameof(MessageReceived)} 이벤트 처리 중 오류 발생: " + ex.Message);
                    }
                }
                catch (WebSocketException ex) when (ex.WebSocketErrorCode == WebSocketError.ConnectionClosedPrematurely)
                {
                    // An abrupt end without a close frame is handled like any other drop.
                    Logger.WriteLog("[WebSocket] 연결이 비정상적으로 종료되었습니다.");
                    HandleDisconnection(client);
                    break;
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    // 종료 요청 - 조용히 종료
                    break;
                }
                catch (Exception ex)
                {
                    // Other receive errors, including reads on a socket replaced or aborted
                    // elsewhere, also go to HandleDisconnection, which ignores sockets that are no
                    // longer current.
                    Logger.WriteLog("[WebSocket] 메시지 수신 중 오류 발생: " + ex.Message);
                    HandleDisconnection(client);
                    break;
                }
            }

            // Covers leaving the loop because the state left Open; after a catch above has already
            // handled the drop, this second call returns early because _client no longer refers to
            // this socket.
            if (!token.IsCancellationRequested)
                HandleDisconnection(client);
        }

        /// <summary>
        /// 연결 유지 확인 타이머 시작 (30초마다 Ping 전송)
        /// </summary>
        private void StartKeepAlive()
        {
            // Called again on every reconnect; disposing the old timer first keeps a single ping
            // timer.
            _keepAliveTimer?.Dispose();
            // First ping after 30 seconds, then every 30 seconds.
            _keepAliveTimer = new System.Threading.Timer(
                async _ => await SendPingAsync(),
                null,
                _keepAliveInterval,
                _keepAliveInterval);
        }

        /// <summary>
        /// 연결 유지 확인 타이머 중지
        /// </summary>
        private void StopKeepAlive()
        {
            _keepAliveTimer?.Dispose();
            _keepAliveTimer = null;
        }

        /// <summary>
        /// 연결 유지용 Ping 메시지 전송
        /// </summary>
        private async Task SendPingAsync()
        {
            // Snapshot, so the state check, the send and any drop handling all refer to the same
            // socket even if _client is swapped meanwhile.
            var client = _client;
            if (client?.State != WebSocketState.Open) return;

            try
            {
                var pingMessage = JsonConvert.SerializeObject(new
                {
                    type = "ping",
                    timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                });

                var bytes = Encoding.UTF8.GetBytes(pingMessage);
                var segment = new ArraySegment<byte>(bytes);

                // A send that does not finish within 5 seconds is cancelled and handled as a drop
                // in the catch below.
                using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                await client.SendAsync(segment, WebSocketMessageType.Text, true, timeoutCts.Token);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("[WebSocket] Ping 전송 실패: " + ex.Message);
                // Ping 전송 실패 시 연결이 끊어진 것으로 간주해 재연결 처리
                HandleDisconnection(client);
            }
        }

        /// <summary>
        /// 연결 끊김 처리
        /// </summary>
        private void HandleDisconnection(ClientWebSocket? disconnectedClient)
        {
            // Ignores calls during a close and calls for a socket that is not current, such as a
            // replaced socket's receive loop or a late ping failure.
            if (_isClosing || !ReferenceEquals(_client, disconnectedClient))
                return;

            // The receive loop and the ping timer can both report the same socket; only the caller
            // whose CompareExchange clears _client goes on.
            if (!ReferenceEquals(Interlocked.CompareExchange(ref _client, null, disconnectedClient), disconnectedClient))
                return;

            try
            {
                // Abort rather than a close handshake, because the connection is already treated
                // as broken.
                disconnectedClient.Abort();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("[WebSocket] 끊어진 연결 정리 중 오류 발생: " + ex.Message);
            }
            finally
            {
                disconnectedClient.Dispose();
            }

            StopKeepAlive();
            NotifyDisconnectedOnce();
            // If a loop is still running this call does nothing; that loop's exit check restarts
            // it when needed.
            StartReconnectLoop();
        }

        /// <summary>
        /// 연결 실패 후 계속 재시도
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task RetryConnectionLoopAsync(CancellationToken token)
        {
            // Binds the static loop to this instance's AttemptConnectionAsync, Task.Delay and
            // logging.
            await RunReconnectLoopAsync(
                AttemptConnectionAsync,
                Task.Delay,
                LogReconnectAttempt,
                token);
        }

        /// <summary>
        /// 재연결 루프 실행
        /// </summary>
        /// <param name="attemptConnectionAsync">단발 연결 시도</param>
        /// <param name="delayAsync">지연 처리</param>
        /// <param name="onRetryScheduled">재시도 예약 로그 처리</param>
        /// <param name="token">종료 토큰</param>
        /// <returns></returns>
        internal static async Task RunReconnectLoopAsync(
            Func<CancellationToken, Task<bool>> attemptConnectionAsync,
            Func<TimeSpan, CancellationToken, Task> delayAsync,
            Action<int, TimeSpan> onRetryScheduled,
            CancellationToken token)
        {
            // Counts from 1, so the first reconnect waits 1 second.
            var retryAttempt = 0;

            while (!token.IsCancellationRequested)
            {
                retryAttempt++;

                // The delay comes before each attempt: attempt 3 waits 4 seconds, attempt 7 waits
                // 30 seconds.
                var delay = GetReconnectDelay(retryAttempt);
                onRetryScheduled(retryAttempt, delay);

                try
                {
                    // Cancellation during the wait ends the loop without another attempt.
                    await delayAsync(delay, token);
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    break;
                }

                // With AttemptConnectionAsync, failures come back as false, so false moves on to
                // the next count and true ends the loop.
                if (await attemptConnectionAsync(token))
                    break;
            }
        }

        /// <summary>
        /// 재시도 횟수에 따른 대기 시간 계산
        /// </summary>
        /// <param name="retryAttempt">재시도 횟수</param>
        /// <returns>다음 재시도까지 대기할 시간</returns>
        internal static TimeSpan GetReconnectDelay(int retryAttempt)
        {
            // Attempt numbers start at 1; zero or below is rejected.
            if (retryAttempt <= 0)
                throw new ArgumentOutOfRangeException(nameof(retryAttempt));

            // From the sixth attempt on, the wait stays at 30 seconds.
            if (retryAttempt > FastRetryLimit)
                return PersistentReconnectDelay;

            // 1000 ms times 2^(n-1): n = 1 gives 1 second, n = 5 gives 16 seconds.
            return TimeSpan.FromMilliseconds(BaseReconnectDelayMs * Math.Pow(2, retryAttempt - 1));
        }

        /// <summary>
        /// 재연결 루프 시작
        /// </summary>
        private void StartReconnectLoop()
        {
            // ConnectAsync, HandleDisconnection and the loop's own restart can all call this; the
            // lock keeps at most one loop task running.
            lock (_reconnectSync)
            {
                if (_reconnectTask is { IsCompleted: false })
                    return;

                // _cts is read when the task starts, so the loop runs on the current source's
                // token.
                _reconnectTask = Task.Run(() => RunReconnectLoopSafelyAsync(_cts.Token));
            }
        }

        /// <summary>
        /// 재연결 루프 실행 후 필요 시 재시작
        /// </summary>
        /// <param name="token">재연결 종료 토큰</param>
        /// <returns></returns>
        private async Task RunReconnectLoopSafelyAsync(CancellationToken token)
        {
            try
            {
                await RetryConnectionLoopAsync(token);
            }
            finally
            {
                var shouldRestart = false;

                lock (_reconnectSync)
                {
                    // Cleared under the same lock StartReconnectLoop uses, so any later call can
                    // start a new loop.
                    _reconnectTask = null;

                    // 루프 종료 직전 새 끊김 알림이 들어왔을 수 있으므로 자기 자신도 종료 직전에 확인
                    shouldRestart = !_isClosing && (_client is null || _client.State != WebSocketState.Open);
                }

                // The restart happens outside the lock, since StartReconnectLoop takes it again.
                if (shouldRestart)
                    StartReconnectLoop();
            }
        }

        /// <summary>
        /// 재연결 예약 로그 기록
        /// </summary>
        /// <param name="retryAttempt">재시도 횟수</param>
        /// <param name="delay">다음 재시도까지 대기할 시간</param>
        private static void LogReconnectAttempt(int retryAttempt, TimeSpan delay)
        {
            // Fast-phase attempts log their count out of 5; later ones log the long-interval
            // phase.
            var phase = retryAttempt <= FastRetryLimit
                ? $"시도 {retryAttempt}/{FastRetryLimit}"
                : "장기 재연결";

            Logger.WriteLog($"[WebSocket] {delay.TotalSeconds}초 후 재연결을 시도합니다... ({phase})");
        }

        /// <summary>
        /// 연결 끊김 이벤트 중복 발행 방지
        /// </summary>
        private void NotifyDisconnectedOnce()
        {
            // Only the 0 to 1 change raises the event, so a failed ConnectAsync and the reconnect
            // loop's repeated failures report one outage once.
            if (Interlocked.Exchange(ref _disconnectedEventRaised, 1) == 0)
                InvokeEventSafely(Disconnected, nameof(Disconnected));
        }

        /// <summary>
        /// 이벤트 구독자 예외 격리
        /// </summary>
        /// <param name="eventHandler">호출할 이벤트</param>
        /// <param name="eventName">이벤트 이름</param>
        private static void InvokeEventSafely(Action? eventHandler, string eventName)
        {
            if (eventHandler is null) return;

            // Each handler gets its own try, so one throwing subscriber neither stops the rest nor
            // breaks the connect or close path that raised the event.
            foreach (Action handler in eventHandler.GetInvocationList())
            {
                try
                {
                    handler();
                }
                catch (Exception ex)
                {
                    Logger.WriteLog($"[WebSocket] {eventName} 이벤트 처리 중 오류 발생: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// 정상 종료 프레임을 시도하되 일정 시간 후 강제 종료
        /// </summary>
        /// <param name="client">종료할 WebSocket 클라이언트</param>
        /// <param name="reason">종료 사유</param>
        /// <returns></returns>
        private static async Task CloseClientSafelyAsync(ClientWebSocket client, string reason)
        {
            // A close frame can only be sent from Open or CloseReceived; a socket in any other
            // state is left as it is.
            if (client.State != WebSocketState.Open && client.State != WebSocketState.CloseReceived)
                return;

            using var closeCts = new CancellationTokenSource(CloseHandshakeTimeout);

            try
            {
                // Sends a close frame and waits for the server's answer; the 5-second token bounds
                // that wait.
                await client.CloseAsync(WebSocketCloseStatus.NormalClosure, reason, closeCts.Token)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (closeCts.IsCancellationRequested)
            {
                Logger.WriteLog($"[WebSocket] 연결 종료가 {CloseHandshakeTimeout.TotalSeconds}초 안에 완료되지 않아 강제 종료합니다.");
                // Abort ends the socket without the handshake, so the caller is not held up
                // longer.
                client.Abort();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("[WebSocket] 연결 종료 중 오류 발생: " + ex.Message);
                client.Abort();
            }
        }

        /// <summary>
        /// 닫는 중 또는 닫힌 서비스 인스턴스를 다시 연결하지 않도록 차단
        /// </summary>
        private void PrepareForConnect()
        {
            // A disposed instance cannot be reconnected.
            if (Volatile.Read(ref _disposed) != 0)
                throw new ObjectDisposedException(nameof(WebSocketClientService));

            lock (_closeSync)
            {
                // A close still running would take out any new socket, so connecting is refused
                // until it has ended.
                if (_closeTask is { IsCompleted: false })
                    throw new InvalidOperationException("WebSocket 연결 종료가 진행 중입니다.");

                _closeTask = null;
                // Lets HandleDisconnection, attempts and the reconnect loop act again for the new
                // connection.
                _isClosing = false;
            }
        }

        /// <summary>
        /// 이전 연결에서 취소처리된 토큰 소스를 재사용하지 않도록 갱신
        /// </summary>
        private void RenewCancellationTokenSourceIfNeeded()
        {
            // A source that has not been cancelled is kept, so repeated ConnectAsync calls share
            // one token.
            if (!_cts.IsCancellationRequested)
                return;

            // Loops still holding the old token were already told to stop by its cancellation.
            _cts.Dispose();
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// 현재 연결과 재연결 루프를 정리하며 동시 호출은 하나의 종료 작업을 공유
        /// </summary>
        /// <returns>종료 처리 완료 작업</returns>
        public Task CloseAsync()
        {
            Task closeTask;

            lock (_closeSync)
            {
                // The first caller starts CloseCoreAsync; concurrent and later callers get the
                // same task until PrepareForConnect clears it.
                closeTask = _closeTask ??= CloseCoreAsync();
            }

            return closeTask;
        }

        /// <summary>
        /// 실제 연결 종료 처리
        /// </summary>
        /// <returns>종료 처리 완료 작업</returns>
        private async Task CloseCoreAsync()
        {
            // Set before cancelling, so drop handling and the reconnect restart check see the
            // close and stay quiet.
            _isClosing = true;
            // Stops reconnect delays, queued attempts and each receive loop at its next check.
            _cts.Cancel();
            StopKeepAlive();

            // 재연결 루프 예외가 종료 경로에 전파되지 않도록 보관
            Task? reconnectTask;

            lock (_reconnectSync)
            {
                reconnectTask = _reconnectTask;
            }

            if (reconnectTask is not null)
            {
                try
                {
                    // Waits for the loop to end so it cannot swap in a new socket after the
                    // current one is taken out below.
                    await reconnectTask.ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("[WebSocket] 재연결 루프 종료 중 오류 발생: " + ex.Message);
                }
            }

            // No token here: the close must acquire the semaphore, which waits out any attempt
            // still running, before it takes _client.
            await _connectionSemaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // Taken out atomically, so a HandleDisconnection call for this socket finds
                // _client changed and returns.
                var client = Interlocked.Exchange(ref _client, null);

                try
                {
                    if (client is not null)
                        await CloseClientSafelyAsync(client, "클라이언트가 연결을 종료했습니다.").ConfigureAwait(false);
                }
                finally
                {
                    client?.Dispose();
                }
            }
            finally
            {
                _connectionSemaphore.Release();
            }

            // Raised directly, not through the once-only flag, so subscribers hear of the close
            // even after a drop was already reported.
            InvokeEventSafely(Disconnected, nameof(Disconnected));
        }

        /// <summary>
        /// 연결 종료 및 리소스 해제
        /// </summary>
        public void Dispose()
        {
            // Only the first call goes on.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;

            // Blocks until the close has finished, then disposes the token source, timer and
            // semaphore.
            CloseAsync().GetAwaiter().GetResult();

            _cts.Dispose();
            _keepAliveTimer?.Dispose();
            _connectionSemaphore.Dispose();
        }
    }
}
