using Newtonsoft.Json;
using PosAgent.Core.Utils;
using PosAgent.Models.Order;
using PosAgent.Models.Pickup;
using PosAgent.Models.Setting;
using PosAgent.Models.Socket;
using PosAgent.Services.Setting.Facade;

namespace PosAgent.Services.Pickup.Facade;

/// <summary>
/// Pickup 시스템과의 통신 계층 Facade.
///
/// 본 Facade 가 구현하는 범위:
///   - Pickup 전용 HTTP 클라이언트(주문 등록/취소/완료, health check, 펌웨어, 활성 주문)
///   - Pickup 전용 WebSocket 클라이언트(Push 이벤트 수신)
///   - Pickup 설정(PickupSetting) 로드 / 미적용 시 no-op
///   - Pickup 연결 상태(ConnectionStatus) 이벤트
///   - 주기 health 폴링 및 active 상태 전이 이벤트
///
/// Pickup 설정은 ConnectAsync 호출 시 로드한다.
/// </summary>
public class PickupFacade : IPickupFacade
{
    private readonly ISettingFacade _settingFacade;
    private readonly IPickupHttpClient _httpClient;
    private readonly IPickupWebSocketClient _webSocket;

    private PickupSetting? _setting;

    /// <summary>주기 health 폴링 타이머 (Setting.HealthCheckSeconds 기반). WS 연결 여부와 무관하게 동작한다.</summary>
    private System.Threading.Timer? _healthTimer;
    /// <summary>
    /// Capacity of one; PollHealthOnceAsync takes it with a zero timeout, so overlapping polls are
    /// dropped rather than queued.
    /// </summary>
    private readonly System.Threading.SemaphoreSlim _healthPollLock = new(1, 1);

    /// <summary>마지막 edge.status emit 값(엣지 전이 감지용). StopHealthPolling 에서 리셋.</summary>
    private bool? _lastVisionOk;
    private bool? _lastBeamOk;
    private string? _lastVersion;

    /// <summary>health 응답 성공 여부 캐시(active 판정 입력만 제공). StopHealthPolling 에서 리셋.</summary>
    private bool? _lastHealthOk;

    /// <summary>마지막 active 값(상태 전이 + 사유 로깅 용).</summary>
    private bool _lastActive;
    private readonly object _activeSync = new();

    /// <summary>active = isConnected && health.ok && vision && beam.</summary>
    public bool IsActive =>
        IsConnected && _lastHealthOk == true && _lastVisionOk == true && _lastBeamOk == true;

    /// <summary>ConnectAsync 실제 실행(=WS configure)을 한 번만 하기 위한 idempotent 가드.</summary>
    private bool _connectInvoked;

    /// <summary>마지막으로 발생한 ConnectionStatus/Message 캐시. 가드로 인한 no-op 시에도 발행.</summary>
    private ConnectionStatus _lastConnectionStatus = ConnectionStatus.Disconnected;
    private string _lastConnectionMessage = string.Empty;

    /// <summary>Pickup 연결 상태 변경 이벤트.</summary>
    public event Action<ConnectionStatus, string>? OnConnectionStatusChanged;

    /// <summary>픽업 준비 Push 이벤트.</summary>
    public event Action<PickupReadyEvent>? OnPickupReady;

    /// <summary>수령 완료 Push 이벤트.</summary>
    public event Action<PickupCompletedEvent>? OnPickupCompleted;

    /// <summary>중단 Push 이벤트.</summary>
    public event Action<PickupAbortedEvent>? OnPickupAborted;

    /// <summary>장치 상태 Push 이벤트.</summary>
    public event Action<EdgeStatusEvent>? OnEdgeStatus;

    /// <summary>Pickup 엣지 active 상태가 전이될 때. payload=active(bool). 입력 = IsConnected && health.ok && vision && beam.</summary>
    public event Action<bool>? OnActiveStateChanged;

    /// <summary>Pickup 전송 연결 여부.</summary>
    public bool IsConnected => _webSocket.IsOpen;

    /// <summary>Pickup 기능 활성 여부. 설정 로드 전 기본값은 false.</summary>
    public bool IsEnabled => _setting?.Enabled ?? false;

    /// <summary>주기 health 폴링으로 받은 최신 버전.</summary>
    public string? LastKnownVersion => _lastVersion;

    public PickupFacade(ISettingFacade settingFacade)
        : this(settingFacade, new PickupHttpClient(), new PickupWebSocketClient())
    {
    }

    public PickupFacade(ISettingFacade settingFacade, IPickupHttpClient httpClient, IPickupWebSocketClient webSocket)
    {
        _settingFacade = settingFacade;
        _httpClient = httpClient;
        _webSocket = webSocket;

        // WebSocket 클라이언트 이벤트 구독
        _webSocket.Connected += OnWsConnected;
        _webSocket.Disconnected += OnWsDisconnected;
        _webSocket.MessageReceived += OnWsMessageReceived;
    }

    private void RaiseConnectionStatus(ConnectionStatus status, string message)
    {
        // The last status is cached before raising the event, so the guarded path in ConnectAsync
        // can publish the same status again.
        _lastConnectionStatus = status;
        _lastConnectionMessage = message;
        OnConnectionStatusChanged?.Invoke(status, message);
    }

    /// <summary>Pickup 통신 계층을 시작한다 (PickupSetting 미적용 시 자동 no-op).</summary>
    public async Task ConnectAsync()
    {
        // idempotent 가드: 동일 인스턴스의 중복 호출은 재실행하지 않고 마지막 상태만 다시 발행한다.
        if (_connectInvoked)
        {
            Logger.WriteLog("[Pickup] ConnectAsync skip: 이미 호출됨 (idempotent guard)", nameof(ConnectAsync));
            RaiseConnectionStatus(_lastConnectionStatus, _lastConnectionMessage);
            return;
        }

        // Set before loading settings, so even a call that ends as disabled or misconfigured
        // blocks later calls until DisconnectAsync.
        _connectInvoked = true;

        try
        {
            _setting = await _settingFacade.LoadPickupSettingAsync();
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[Pickup] PickupSetting 로드 실패: {ex.Message}", nameof(ConnectAsync));
            // A settings load failure is treated the same as a disabled pickup feature: no
            // connection is attempted and no exception is thrown.
            _setting = null;
        }

        if (_setting == null || !_setting.Enabled)
        {
            Logger.WriteLog("[Pickup] 설정 비활성 또는 미존재 — 통신 계층 비활성화.", nameof(ConnectAsync));
            RaiseConnectionStatus(ConnectionStatus.Disconnected, "Pickup disabled");
            return;
        }

        // The checks run in this order: settings present, enabled, then a host and a positive
        // port. Polling starts only after all of them pass.
        if (string.IsNullOrEmpty(_setting.Host) || _setting.Port <= 0)
        {
            Logger.WriteLog("[Pickup] Host/Port 설정 누락 — 접속 시도하지 않음.", nameof(ConnectAsync));
            RaiseConnectionStatus(ConnectionStatus.Disconnected, "Pickup host/port missing");
            return;
        }

        // HTTP 클라이언트 설정
        _httpClient.Configure(_setting.Host, _setting.Port, _setting.UseSecure);

        // WebSocket URL: 설정의 Host/Port + 보안 옵션에서 파생 (ws[s]://{Host}:{Port}/pickup/events)
        var wsScheme = _setting.UseSecure ? "wss" : "ws";
        _webSocket.WebSocketUrl = $"{wsScheme}://{_setting.Host}:{_setting.Port}/pickup/events";

        RaiseConnectionStatus(ConnectionStatus.Connecting, "Connecting...");

        try
        {
            // The client handles its own failures and retries, so a failed first attempt usually
            // reports through OnWsDisconnected as Reconnecting rather than through this catch.
            await _webSocket.ConnectAsync();
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[Pickup] ConnectAsync 예외: {ex.Message}", nameof(ConnectAsync));
            RaiseConnectionStatus(ConnectionStatus.Disconnected, ex.Message);
        }

        // WS 연결 결과와 무관하게 health 폴링을 시작한다 (WS 상태와 엣지 상태는 별개 입력).
        StartHealthPolling();
    }

    /// <summary>WebSocket 연결을 종료하고 health 폴링을 정지한다(즉시).</summary>
    public async Task DisconnectAsync()
    {
        // 폴링을 먼저 정지한 뒤 WS 를 닫는다.
        StopHealthPolling();
        // The status cache is not reset here; CloseAsync raises Disconnected, which caches
        // Reconnecting through OnWsDisconnected.
        try
        {
            await _webSocket.CloseAsync();
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[Pickup] DisconnectAsync 예외: {ex.Message}", nameof(DisconnectAsync));
        }

        // 가드 리셋 — 다음 ConnectAsync 가 정상 동작할 수 있도록.
        _connectInvoked = false;
    }

    /// <summary>주문을 Pickup 통신 계층으로 등록한다.</summary>
    public async Task<bool> RegisterOrderAsync(OrderDetailResponse orderDetail)
    {
        if (!IsEnabled)
        {
            Logger.WriteLog($"[Pickup] RegisterOrderAsync skip: IsEnabled=false (displayOrderNo={orderDetail?.DisplayOrderNo})", nameof(RegisterOrderAsync));
            return false;
        }

        try
        {
            var request = BuildRegisterRequest(orderDetail);
            return await _httpClient.PostRegisterAsync(request);
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[Pickup] RegisterOrderAsync 예외 displayOrderNo={orderDetail?.DisplayOrderNo}: {ex.Message}", nameof(RegisterOrderAsync));
            return false;
        }
    }

    /// <summary>주문 취소를 Pickup 통신 계층으로 전송한다.</summary>
    public async Task<bool> CancelOrderAsync(string orderNo)
    {
        if (!IsEnabled)
        {
            return false;
        }

        try
        {
            return await _httpClient.PostCancelAsync(orderNo);
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[Pickup] CancelOrderAsync 예외: {ex.Message}", nameof(CancelOrderAsync));
            return false;
        }
    }

    /// <summary>주문 수동 완료를 Pickup 통신 계층으로 전송한다.</summary>
    public async Task<bool> CompleteOrderAsync(string orderNo)
    {
        if (!IsEnabled)
        {
            return false;
        }

        try
        {
            // Completion is always sent with the reason "manual".
            return await _httpClient.PostCompleteAsync(orderNo, "manual");
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[Pickup] CompleteOrderAsync 예외: {ex.Message}", nameof(CompleteOrderAsync));
            return false;
        }
    }

    /// <summary>Pickup 통신 계층 health check.</summary>
    public async Task<bool> HealthCheckAsync()
    {
        if (!IsEnabled)
        {
            return false;
        }

        try
        {
            return await _httpClient.GetHealthAsync();
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[Pickup] HealthCheckAsync 예외: {ex.Message}", nameof(HealthCheckAsync));
            return false;
        }
    }

    /// <summary>Pickup Edge 의 펌웨어 메타정보 조회.</summary>
    public async Task<FirmwareInfoResponse?> GetFirmwareInfoAsync(CancellationToken ct = default)
    {
        if (!IsEnabled)
        {
            Logger.WriteLog("[Pickup] GetFirmwareInfoAsync skip: IsEnabled=false", nameof(GetFirmwareInfoAsync));
            return null;
        }

        try
        {
            return await _httpClient.GetFirmwareInfoAsync(ct);
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[Pickup] GetFirmwareInfoAsync 예외: {ex.Message}", nameof(GetFirmwareInfoAsync));
            return null;
        }
    }

    /// <summary>Pickup Edge 의 펌웨어 업로드 진행 상태 조회.</summary>
    public async Task<FirmwareStatusResponse?> GetFirmwareStatusAsync(CancellationToken ct = default)
    {
        if (!IsEnabled)
        {
            return null;
        }

        try
        {
            return await _httpClient.GetFirmwareStatusAsync(ct);
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[Pickup] GetFirmwareStatusAsync 예외: {ex.Message}", nameof(GetFirmwareStatusAsync));
            return null;
        }
    }

    /// <summary>Pickup Edge 의 활성 주문 조회.</summary>
    public async Task<List<PickupActiveOrder>?> GetActiveOrdersAsync(CancellationToken ct = default)
    {
        if (!IsEnabled)
        {
            return null;
        }

        try
        {
            return await _httpClient.GetActiveOrdersAsync(ct);
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[Pickup] GetActiveOrdersAsync 예외: {ex.Message}", nameof(GetActiveOrdersAsync));
            return null;
        }
    }

    /// <summary>Pickup Edge 에 펌웨어 업로드.</summary>
    /// <param name="firmwareStream">펌웨어 바이너리 읽기 스트림</param>
    /// <param name="fileName">원본 파일명</param>
    /// <param name="sha256">SHA-256 hex hash</param>
    /// <param name="targetVersion">업로드 대상</param>
    /// <param name="onProgress">진행률 콜백 (bytesSent, totalLength)</param>
    /// <param name="ct">취소 토큰 (기본 none)</param>
    public async Task<FirmwareUploadResponse> UploadFirmwareAsync(
        Stream firmwareStream,
        string fileName,
        string sha256,
        string targetVersion,
        Action<long, long> onProgress,
        CancellationToken ct = default)
    {
        if (!IsEnabled)
        {
            Logger.WriteLog(
                $"[Pickup] UploadFirmwareAsync skip: IsEnabled=false target={targetVersion}",
                nameof(UploadFirmwareAsync));
            return new FirmwareUploadResponse
            {
                Ok = false,
                Error = "disabled",
                Message = "Pickup 통신 비활성"
            };
        }

        try
        {
            return await _httpClient.UploadFirmwareAsync(firmwareStream, fileName, sha256, targetVersion, onProgress, ct);
        }
        catch (Exception ex)
        {
            Logger.WriteLog(
                $"[Pickup] UploadFirmwareAsync 예외 target={targetVersion}: {ex.Message}",
                nameof(UploadFirmwareAsync));
            return new FirmwareUploadResponse
            {
                Ok = false,
                Error = "exception",
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// 입력 Host/Port 로 Pickup health check 를 1회 시도한다(설정 다이얼로그 일회성).
    /// 성공 시 true. 영속 설정(PickupSetting)·연결 상태는 변경하지 않는다.
    /// </summary>
    public async Task<bool> TestConnectionAsync(string host, int port, bool useSecure)
    {
        if (string.IsNullOrWhiteSpace(host) || port <= 0)
        {
            return false;
        }

        try
        {
            // A separate client is used so that the test never changes the configured _httpClient.
            // Only the host is trimmed.
            var probe = new PickupHttpClient();
            probe.Configure(host.Trim(), port, useSecure);
            return await probe.GetHealthAsync();
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[Pickup] TestConnectionAsync 예외: {ex.Message}", nameof(TestConnectionAsync));
            return false;
        }
    }

    #region [주기 health 폴링]
    /// <summary>health 폴링 초기 지연 (WS handshake 와 무관하게 얼마 후 첫 측정).</summary>
    private static readonly TimeSpan _healthFirstDelay = TimeSpan.FromSeconds(2);

    private void StartHealthPolling()
    {
        // A HealthCheckSeconds value of zero or less turns periodic polling off entirely.
        if (_setting == null || !_setting.Enabled || _setting.HealthCheckSeconds <= 0)
        {
            return;
        }

        // Any earlier timer is disposed so that a reconnect never leaves two pollers running.
        _healthTimer?.Dispose();
        var interval = TimeSpan.FromSeconds(_setting.HealthCheckSeconds);
        // The first poll runs 2 s after start, then repeats every HealthCheckSeconds; for example,
        // with 10 it polls at 2 s, 12 s, 22 s and so on. The returned task is discarded, and
        // errors are handled inside PollHealthOnceAsync.
        _healthTimer = new System.Threading.Timer(
            _ => _ = PollHealthOnceAsync(),
            null,
            _healthFirstDelay,
            interval);

        Logger.WriteLog(
            $"[Pickup] 주기 health 폴링 시작 (interval={_setting.HealthCheckSeconds}s)",
            nameof(StartHealthPolling));
    }

    private void StopHealthPolling()
    {
        _healthTimer?.Dispose();
        _healthTimer = null;
        _lastVisionOk = null;   // stale sticky 방지: 재시작 시 첫 측정을 반드시 emit
        _lastBeamOk = null;
        _lastVersion = null;
        _lastHealthOk = null;
        // health.ok 입력이 해제되므로 active 를 재평가해 전이를 알린다.
        RecomputeActiveAndEmit("health");
    }

    /// <summary>
    /// active 재평가 후 상태 변화 시에만 OnActiveStateChanged 발행.
    /// reason 은 호출 컨텍스트 문자열(ws/vision/beam/health) — 사유 로깅용(필드로 저장하지 않음).
    /// </summary>
    private void RecomputeActiveAndEmit(string reason)
    {
        // The health poll's timer thread and the WebSocket's events both come here: one at a time,
        // so each transition is raised once and in order.
        lock (_activeSync)
        {
            var active = IsActive;
            // Events are raised only on transitions, so repeated recomputes with the same inputs stay
            // silent.
            if (active == _lastActive)
            {
                return;
            }

            _lastActive = active;
            // prev is written as !active because this point is reached only when the value has
            // changed.
            Logger.WriteLog(
                $"[Pickup] active 상태 전이 prev={!active} next={active} reason={reason}",
                nameof(RecomputeActiveAndEmit));

            try
            {
                OnActiveStateChanged?.Invoke(active);
            }
            catch (Exception ex)
            {
                Logger.WriteLog(
                    $"[Pickup] OnActiveStateChanged 핸들러 예외: {ex.Message}",
                    nameof(RecomputeActiveAndEmit));
            }
        }
    }

    /// <summary>
    /// health 상세를 1회 조회해 캐시하고 active 재평가. OnEdgeStatus 는 vision/beam/version 중
    /// 하나라도 변할 때만 발행하며, 조회 성공 시 값은 캐시에 저장된다. health.ok/WS 변화는 OnActiveStateChanged 로 별도 emit.
    /// beam=false 는 active=false 로 연산될 뿐, 이 자체를 에러 분류하지 않는다.
    /// </summary>
    public async Task PollHealthOnceAsync()
    {
        if (!IsEnabled)
        {
            return;
        }

        // 측정 중첩 방지: 직전 측정이 끝날 때까지 이번 주기는 건너뛴다.
        if (!await _healthPollLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            var timer = _healthTimer;
            PickupHealthResponse? health = await _httpClient.GetHealthDetailedAsync();
            // A poll that DisconnectAsync stopped, or a reconnect replaced, while it waited leaves
            // the caches it cleared alone.
            if (timer != _healthTimer) return;
            if (health == null)
            {
                // 조회 실패: health.ok=false 로 캐시 갱신 → active=false (OnActiveStateChanged 만 emit, OnEdgeStatus 는 발행하지 않음).
                Logger.WriteLog("[Pickup] 주기 health: 응답 실패 (emit skip)", nameof(PollHealthOnceAsync));
                // A failed request clears only health.ok. The cached vision, beam and version
                // values stay as they are, so recovery does not raise OnEdgeStatus unless they
                // differ.
                _lastHealthOk = false;
                RecomputeActiveAndEmit("health");
                return;
            }

            // health.ok 가 true 로 전이하는 경우 사유를 health 로 기록한다.
            bool healthOkTransition = _lastHealthOk != true;
            _lastHealthOk = true;

            // An empty version is stored as null so that "" and null do not register as a change.
            var version = string.IsNullOrEmpty(health.Version) ? null : health.Version;
            var changedVision = _lastVisionOk != health.VisionOk;
            var changedBeam = _lastBeamOk != health.BeamOk;
            var changedVersion = _lastVersion != version;
            if (changedVision || changedBeam || changedVersion)
            {
                _lastVisionOk = health.VisionOk;
                _lastBeamOk = health.BeamOk;
                _lastVersion = version;

                Logger.WriteLog(
                    $"[Pickup] 주기 health: vision={health.VisionOk} beam={health.BeamOk} version={health.Version} (emit)",
                    nameof(PollHealthOnceAsync));

                OnEdgeStatus?.Invoke(new EdgeStatusEvent
                {
                    VisionOk = health.VisionOk,
                    BeamOk = health.BeamOk,
                    Version = version
                });
            }

            // active 재평가. 사유는 우선순위로 health.ok 전이 > vision > beam > health(값 불변 재평가).
            var reason = healthOkTransition ? "health"
                : changedVision ? "vision"
                : changedBeam ? "beam"
                : "health";
            RecomputeActiveAndEmit(reason);
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[Pickup] PollHealthOnceAsync 예외: {ex.Message}", nameof(PollHealthOnceAsync));
        }
        finally
        {
            _healthPollLock.Release();
        }
    }
    #endregion

    #region [WebSocket 이벤트 핸들러]
    /// <summary>WebSocket 연결 성공 핸들러.</summary>
    private void OnWsConnected()
    {
        RaiseConnectionStatus(ConnectionStatus.Connected, "Connection successful.");
        RecomputeActiveAndEmit("ws");
    }

    /// <summary>WebSocket 연결 끊김 핸들러.</summary>
    private void OnWsDisconnected()
    {
        RaiseConnectionStatus(ConnectionStatus.Reconnecting, "Connection lost. Attempting to reconnect...");
        RecomputeActiveAndEmit("ws");
    }

    /// <summary>WebSocket 메시지 수신 핸들러 (이벤트 envelope 역직렬화 및 이벤트 발생).</summary>
    private void OnWsMessageReceived(string jsonMessage)
    {
        try
        {
            // 평면 이벤트 메시지: { "type": <이벤트명>, ... }.
            var basePayload = JsonConvert.DeserializeObject<PickupSocketMessage<object>>(jsonMessage);
            // The envelope is parsed once with an untyped payload only to read the type, then
            // parsed again with the payload type that matches it.
            var eventType = basePayload?.EventType;
            if (basePayload == null || string.IsNullOrEmpty(eventType))
            {
                return;
            }

            switch (eventType)
            {
                case "pickup.ready":
                    {
                        var message = JsonConvert.DeserializeObject<PickupSocketMessage<PickupReadyEvent>>(jsonMessage);
                        if (message?.Payload != null)
                        {
                            Logger.WriteLog($"[Pickup] pickup.ready OrderNo={message.Payload.OrderNo} Scanned={message.Payload.ScannedItems}", nameof(OnWsMessageReceived));
                            OnPickupReady?.Invoke(message.Payload);
                        }
                        break;
                    }
                case "pickup.completed":
                    {
                        var message = JsonConvert.DeserializeObject<PickupSocketMessage<PickupCompletedEvent>>(jsonMessage);
                        if (message?.Payload != null)
                        {
                            Logger.WriteLog($"[Pickup] pickup.completed OrderNo={message.Payload.OrderNo} By={message.Payload.By}", nameof(OnWsMessageReceived));
                            OnPickupCompleted?.Invoke(message.Payload);
                        }
                        break;
                    }
                case "pickup.aborted":
                    {
                        var message = JsonConvert.DeserializeObject<PickupSocketMessage<PickupAbortedEvent>>(jsonMessage);
                        if (message?.Payload != null)
                        {
                            Logger.WriteLog($"[Pickup] pickup.aborted OrderNo={message.Payload.OrderNo} Reason={message.Payload.Reason}", nameof(OnWsMessageReceived));
                            OnPickupAborted?.Invoke(message.Payload);
                        }
                        break;
                    }
                case "edge.status":
                    {
                        var message = JsonConvert.DeserializeObject<PickupSocketMessage<EdgeStatusEvent>>(jsonMessage);
                        if (message?.Payload != null)
                        {
                            Logger.WriteLog($"[Pickup] edge.status Vision={message.Payload.VisionOk} Beam={message.Payload.BeamOk}", nameof(OnWsMessageReceived));
                            // Push edge.status events are passed through without updating the
                            // cached vision and beam values, so they do not change IsActive.
                            OnEdgeStatus?.Invoke(message.Payload);
                        }
                        break;
                    }
                default:
                    // 알 수 없는 type 값은 로그만 남기고 무시한다.
                    Logger.WriteLog($"[Pickup] 알 수 없는 eventType: '{basePayload.EventType}'", nameof(OnWsMessageReceived));
                    break;
            }
        }
        catch (JsonException jsonEx)
        {
            // The whole raw message is written to the log when deserialization fails.
            Logger.WriteLog($"[Pickup] 메시지 역직렬화 실패: {jsonMessage}. Error: {jsonEx.Message}", nameof(OnWsMessageReceived));
        }
        catch (Exception ex)
        {
            Logger.WriteLog($"[Pickup] 메시지 처리 중 예외: {ex.Message}", nameof(OnWsMessageReceived));
        }
    }
    #endregion

    #region [내부 유틸리티]
    /// <summary>
    /// 주문 정보를 기반으로 Pickup 등록 요청 객체를 생성하는 내부 메서드.
    /// </summary>
    private PickupRegisterRequest BuildRegisterRequest(OrderDetailResponse orderDetail)
    {
        // Pickup orderNo 4자리 형식 생성 (displayOrderNo 를 4자리 형식으로 변환)
        string orderNoFormatted = orderDetail.DisplayOrderNo.ToString("D4");

        // A null line list produces a request with ItemCount 0 and no items.
        var orderLines = orderDetail.OrderLines ?? new List<OrderLineDetail>();

        // 수량만큼 개별 항목 생성, QrCode 는 "주문번호-순번" 형식
        var items = new List<PickupOrderItem>();
        int itemIndex = 0;

        foreach (var line in orderLines)
        {
            // Each unit becomes its own item with Qty 1. The index runs across all lines, so lines
            // with Qty 2 and Qty 1 give QR codes "0007-0", "0007-1" and "0007-2". A line with Qty
            // of zero or less adds nothing.
            for (int qIdx = 0; qIdx < line.Qty; qIdx++)
            {
                items.Add(new PickupOrderItem
                {
                    MenuId = line.ShopItemId,
                    MenuName = line.ItemName,
                    Qty = 1,
                    QrCode = $"{orderNoFormatted}-{itemIndex}"
                });

                itemIndex++;
            }
        }

        return new PickupRegisterRequest
        {
            OrderNo = orderNoFormatted,
            ItemCount = items.Count,
            Items = items,
            RegisteredAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
        };
    }
    #endregion
}
