/*
 * Tracks one device over HTTP by polling its /health endpoint and turns the results into three
 * events: connection status, device status (OCR, camera, version, upload flag) and an overall
 * active flag. ConnectAsync must run first. It loads and checks the setting, configures the HTTP
 * client, polls once and then starts a timer that keeps polling. DisconnectAsync stops the timer,
 * clears the cached health fields and allows ConnectAsync to run again. Timer callbacks and direct
 * calls share the cached "_last" fields; a one-slot semaphore lets only one poll run at a time.
 */
using Newtonsoft.Json;
using PosAgent.Core.Utils;
using PosAgent.Models.Machine;
using PosAgent.Models.Setting;
using PosAgent.Models.Socket;
using PosAgent.Services.Setting.Facade;

namespace PosAgent.Services.Machine.Facade
{
    /// <summary>
    /// 카드인식기 통합 Façade 구현.
    /// </summary>
    public class MachineFacade : IMachineFacade
    {
        /// <summary>
        /// Source of the device setting, read once per ConnectAsync.
        /// </summary>
        private readonly ISettingFacade _settingFacade;
        /// <summary>
        /// Injected so tests can replace it. It is configured with the setting's host, port and
        /// scheme before the first poll.
        /// </summary>
        private readonly IMachineHttpClient _httpClient;

        /// <summary>
        /// Null until ConnectAsync loads it, or after a failed load. IsEnabled and every poll
        /// depend on it, so polling does nothing while it is null.
        /// </summary>
        private MachineSetting? _setting;
        /// <summary>
        /// The current polling timer. Its identity also marks a polling session, which
        /// PollHealthOnceAsync compares to drop results from a stopped session.
        /// </summary>
        private System.Threading.Timer? _healthTimer;
        /// <summary>
        /// The timer's first tick comes 2 seconds after start, because ConnectAsync has just polled
        /// directly.
        /// </summary>
        private static readonly TimeSpan _healthFirstDelay = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Last values reported by the device; they are compared on each poll so OnMachineStatus
        /// fires only on change. Null means unknown, and IsActive requires OCR and camera to be
        /// true.
        /// </summary>
        private bool? _lastOcrOk;
        private bool? _lastCameraOk;
        private string? _lastVersion;
        private bool _lastUploadEnabled;

        // PollHealth 재진입 차단 — enable 직후 1회 + Timer 주기 폴링이 겹쳐 OnActiveStateChanged 가 두 번 발화되는 것을 방지.
        private readonly SemaphoreSlim _healthPollLock = new SemaphoreSlim(1, 1);

        // active 정의: health OK + OCR OK + 카메라 OK 를 모두 본다.
        private bool? _lastHealthOk;
        /// <summary>
        /// Last active value emitted. It starts false, so the first time the device becomes active
        /// an event fires.
        /// </summary>
        private bool _lastActive;

        // ConnectAsync 재진입 차단 — 같은 세션 내 1회만 동작.
        private bool _connectInvoked;

        /// <summary>마지막으로 발화된 연결 상태 (구독 늦게 해도 즉시 알림 받기 위함).</summary>
        private ConnectionStatus _lastConnectionStatus = ConnectionStatus.Disconnected;
        /// <summary>
        /// Kept with _lastConnectionStatus so a repeated ConnectAsync can emit the same pair again.
        /// </summary>
        private string _lastConnectionMessage = string.Empty;

        /// <inheritdoc />
        public event Action<ConnectionStatus, string> OnConnectionStatusChanged = delegate { };

        /// <inheritdoc />
        public event Action<MachineStatusEvent> OnMachineStatus = delegate { };

        /// <inheritdoc />
        public event Action<bool> OnActiveStateChanged = delegate { };

        /// <inheritdoc />
        public bool IsConnected => _lastHealthOk == true;

        /// <inheritdoc />
        public bool IsEnabled => _setting?.Enabled ?? false;

        /// <inheritdoc />
        public bool IsActive => _lastHealthOk == true && _lastOcrOk == true && _lastCameraOk == true;

        /// <inheritdoc />
        public MachineStatusEvent? LastKnownStatus
            => _lastHealthOk == true
                ? new MachineStatusEvent
                {
                    OcrOk = _lastOcrOk,
                    CameraOk = _lastCameraOk,
                    Version = _lastVersion,
                    UploadEnabled = _lastUploadEnabled
                }
                : null;

        /// <summary>운영용 생성자</summary>
        public MachineFacade(ISettingFacade settingFacade)
            : this(settingFacade, new MachineHttpClient())
        {
        }

        /// <summary>생성자 (테스트용 httpClient 주입)</summary>
        public MachineFacade(ISettingFacade settingFacade, IMachineHttpClient httpClient)
        {
            _settingFacade = settingFacade;
            _httpClient = httpClient;
        }

        /// <summary>
        /// Stores the pair before invoking the handlers, so a replay from ConnectAsync repeats
        /// exactly what was last sent.
        /// </summary>
        private void RaiseConnectionStatus(ConnectionStatus status, string message)
        {
            _lastConnectionStatus = status;
            _lastConnectionMessage = message;
            OnConnectionStatusChanged?.Invoke(status, message);
        }

        /// <inheritdoc />
        public async Task ConnectAsync()
        {
            // After a first call, later calls only repeat the last status until DisconnectAsync
            // clears the flag. This holds even when the first call stopped early because the
            // device was disabled.
            if (_connectInvoked)
            {
                Logger.WriteLog("[Machine] ConnectAsync skip: 이미 호출됨 (idempotent guard)");
                // 재호출이어도 마지막 상태를 다시 emit — 호출자가 늦게 구독해도 끊김으로 보이지 않도록.
                RaiseConnectionStatus(_lastConnectionStatus, _lastConnectionMessage);
                return;
            }
            // Set before the first await, so a repeat call made while settings are still loading
            // already takes the skip path.
            _connectInvoked = true;

            try
            {
                _setting = await _settingFacade.LoadMachineSettingAsync();
            }
            catch (Exception ex)
            {
                // A load failure is handled like a missing setting and ends in the Disconnected
                // branch below.
                Logger.WriteLog("[Machine] MachineSetting 로드 실패: " + ex.Message);
                _setting = null;
            }

            // Returning here starts no polling, and PollHealthOnceAsync does nothing because
            // IsEnabled stays false.
            if (_setting == null || !_setting.Enabled)
            {
                Logger.WriteLog("[Machine] 설정 비활성 또는 미존재 — 폴링 비활성화.");
                RaiseConnectionStatus(ConnectionStatus.Disconnected, "Machine disabled");
                return;
            }

            // A zero or negative port counts as missing, like an empty host.
            if (string.IsNullOrEmpty(_setting.Host) || _setting.Port <= 0)
            {
                Logger.WriteLog("[Machine] Host/Port 설정 누락 — 폴링하지 않음.");
                RaiseConnectionStatus(ConnectionStatus.Disconnected, "Machine host/port missing");
                return;
            }

            // The client must have a base URL before the poll below, or GetHealthDetailedAsync
            // returns null at once.
            _httpClient.Configure(_setting.Host, _setting.Port, _setting.UseSecure);
            RaiseConnectionStatus(ConnectionStatus.Connecting, "Connecting...");
            // Polls once right away so callers learn Connected or Reconnecting without waiting for
            // the timer's first tick.
            await PollHealthOnceAsync();
            StartHealthPolling();
        }

        /// <inheritdoc />
        public Task DisconnectAsync()
        {
            // Clears the cached health fields and may emit active=false before the status event
            // below.
            StopHealthPolling();
            // Allows the next ConnectAsync to reload the setting and reconfigure the client.
            _connectInvoked = false;
            RaiseConnectionStatus(ConnectionStatus.Disconnected, "Machine disconnected");
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public async Task<bool> TestConnectionAsync(string host, int port, bool useSecure)
        {
            // Checks any host and port without touching the configured client or the cached state,
            // for example to try values before saving them.
            if (string.IsNullOrWhiteSpace(host) || port <= 0)
            {
                return false;
            }
            try
            {
                // A separate instance, so the main client's base URL stays unchanged; it still
                // uses the shared HttpClient with its 5-second timeout.
                MachineHttpClient probe = new MachineHttpClient();
                probe.Configure(host.Trim(), port, useSecure);
                // The result depends only on the response status code; the body is not read.
                return await probe.GetHealthAsync();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("[Machine] TestConnectionAsync 예외: " + ex.Message);
                return false;
            }
        }

        private void StartHealthPolling()
        {
            // When HealthCheckSeconds is zero or negative, only the single poll made by
            // ConnectAsync happens.
            if (_setting == null || !_setting.Enabled || _setting.HealthCheckSeconds <= 0)
            {
                return;
            }

            // Disposes any earlier timer so two timers never poll at once.
            _healthTimer?.Dispose();
            TimeSpan interval = TimeSpan.FromSeconds(_setting.HealthCheckSeconds);
            // The callback discards the task, so a slow poll can overlap the next tick. The
            // semaphore in PollHealthOnceAsync rejects the overlap. With HealthCheckSeconds = 10,
            // ticks come at 2 s, 12 s, 22 s and so on.
            _healthTimer = new System.Threading.Timer(
                state => { _ = PollHealthOnceAsync(); },
                null,
                _healthFirstDelay,
                interval);

            Logger.WriteLog($"[Machine] 주기 health 폴링 시작 (interval={_setting.HealthCheckSeconds}s)");
        }

        private void StopHealthPolling()
        {
            // Setting the field to null also makes a poll still in flight discard its result,
            // because its captured timer no longer matches.
            _healthTimer?.Dispose();
            _healthTimer = null;
            // Clearing these makes IsActive false and LastKnownStatus null, and the next poll
            // after a reconnect counts every field as changed.
            _lastOcrOk = null;
            _lastCameraOk = null;
            _lastVersion = null;
            _lastHealthOk = null;
            RecomputeActiveAndEmit("health");
        }

        // ---------- active 상태 ----------

        /// <summary>
        /// IsActive 를 다시 계산해 이전 값과 다르면 OnActiveStateChanged 를 발화한다.
        /// </summary>
        private void RecomputeActiveAndEmit(string reason)
        {
            // Compares with the last emitted value, not the previous poll, so repeated polls with
            // the same outcome emit nothing.
            bool next = IsActive;
            bool prev = _lastActive;
            if (next == prev)
            {
                return;
            }
            _lastActive = next;
            Logger.WriteLog($"[Machine] active 상태 전이 prev={prev} next={next} reason={reason}");
            try
            {
                // A handler exception is logged and swallowed so the poll that triggered it still
                // finishes and releases its lock.
                OnActiveStateChanged?.Invoke(next);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("[Machine] OnActiveStateChanged 핸들러 예외: " + ex.Message);
            }
        }

        /// <summary>1회 health 폴링. 실패 시 IsConnected=false 로 자연스럽게 전이된다.</summary>
        public async Task PollHealthOnceAsync()
        {
            // False until ConnectAsync has loaded an enabled setting, so early timer ticks or
            // direct calls do nothing.
            if (!IsEnabled)
            {
                return;
            }

            // 동시 진입 차단 — OnActiveStateChanged 가 더블 발화되지 않도록.
            if (!await _healthPollLock.WaitAsync(0))
            {
                // A zero wait returns at once, so an overlapping poll is skipped rather than
                // queued.
                return;
            }
            try
            {
                // Captured before the await so the check after it can tell whether polling was
                // stopped or restarted meanwhile.
                var timer = _healthTimer;
                MachineHealthResponse? detailed = await _httpClient.GetHealthDetailedAsync();
                // A poll that DisconnectAsync stopped, or a reconnect replaced, while it waited
                // leaves the state it cleared alone.
                if (timer != _healthTimer) return;
                // Null covers a network error, a non-success status, an unset base URL or a body
                // that reads as null. The diagnostic fields keep their values; only the health
                // flag turns false, which is enough to make IsActive false.
                if (detailed == null)
                {
                    Logger.WriteLog("[Machine] 주기 health: 응답 실패");
                    _lastHealthOk = false;
                    // Raised on every failed poll, not only on the first failure.
                    RaiseConnectionStatus(ConnectionStatus.Reconnecting, "Connection lost. Retrying...");
                    RecomputeActiveAndEmit("health");
                    return;
                }
                _lastHealthOk = true;
                // Raised on every successful poll, so subscribers receive Connected again on each
                // tick.
                RaiseConnectionStatus(ConnectionStatus.Connected, "Connection successful.");

                // version 은 빈 문자열을 null 로 정규화 — version 만 다른 경우를 변경 분기에서 잡기 위함.
                string? version = string.IsNullOrEmpty(detailed.Version) ? null : detailed.Version;

                // 진단 필드 + version + uploadEnabled 변경 감지 — 변경 시에만 emit.
                bool ocrChanged = _lastOcrOk != detailed.OcrOk;
                bool cameraChanged = _lastCameraOk != detailed.CameraOk;
                bool versionChanged = _lastVersion != version;
                bool uploadChanged = _lastUploadEnabled != detailed.UploadEnabled;
                // All four fields are replaced together when any one differs. For example, if OCR
                // goes from true to false with the rest the same, one OnMachineStatus event
                // carries all four new values.
                if (ocrChanged || cameraChanged || versionChanged || uploadChanged)
                {
                    _lastOcrOk = detailed.OcrOk;
                    _lastCameraOk = detailed.CameraOk;
                    _lastVersion = version;
                    _lastUploadEnabled = detailed.UploadEnabled;
                    Logger.WriteLog($"[Machine] 주기 health: ocr={detailed.OcrOk} camera={detailed.CameraOk} version={detailed.Version} (emit)");
                    OnMachineStatus?.Invoke(new MachineStatusEvent
                    {
                        OcrOk = detailed.OcrOk,
                        CameraOk = detailed.CameraOk,
                        Version = version,
                        UploadEnabled = detailed.UploadEnabled
                    });
                }

                // Runs after the fields are updated, so active is true only when health succeeded
                // and both OCR and camera report true.
                RecomputeActiveAndEmit("health");
            }
            catch (Exception ex)
            {
                // An exception leaves the cached state as it was before this poll; only a log line
                // records it.
                Logger.WriteLog("[Machine] PollHealthOnceAsync 예외: " + ex.Message);
            }
            finally
            {
                // Runs on every exit path, including the early return after the timer check, so
                // the next poll can enter.
                _healthPollLock.Release();
            }
        }

    }
}
