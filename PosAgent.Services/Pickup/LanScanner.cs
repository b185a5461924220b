using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PosAgent.Core.Utils;

namespace PosAgent.Services.Pickup
{
    public class LanScanner : ILanScanner
    {
        private const int TcpConnectTimeoutMs = 1500;
        private const int HealthHttpTimeoutMs = 3000;
        private const int MaxParallelism = 32;

        private CancellationTokenSource _currentCts;
        private readonly object _scanLock = new object();
        private static readonly System.Net.Http.HttpClient _httpClient = new System.Net.Http.HttpClient();

        public async Task ScanAsync(
            int port,
            Action<string> onPortOpen,
            Action<string> onHealthVerified,
            CancellationToken ct,
            string healthPath = "/pickup/health")
        {
            // 1. 새 스캔 시작 시 이전 스캔 자동 취소 + 새 토큰 조립
            CancellationTokenSource linkedCts;
            // The workers read this copy: a newer scan disposes linkedCts, whose Token then throws.
            CancellationToken token;
            // The lock makes "cancel the previous scan, then publish the new source" one step, so
            // two overlapping ScanAsync calls cannot both keep running. The previous scan's
            // finally sees that _currentCts no longer matches its own source and leaves the field
            // alone.
            lock (_scanLock)
            {
                // Cancel comes before Dispose so the previous scan's token fires and its workers
                // stop. The previous ScanAsync still disposes its own linkedCts in its finally.
                _currentCts?.Cancel();
                _currentCts?.Dispose();
                // The token is linked to the caller's ct, so either the caller or a newer scan can
                // stop this sweep.
                linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                token = linkedCts.Token;
                _currentCts = linkedCts;
            }

            try
            {
                var targets = EnumerateScanTargets(out var subnetSummary);
                Logger.WriteLog($"[LanScanner] 활성 서브넷: {subnetSummary}", nameof(ScanAsync));

                if (targets.Count == 0)
                {
                    Logger.WriteLog("[LanScanner] 스캔 대상 IP 없음 (활성 NIC 미발견 또는 비호환 서브넷)", nameof(ScanAsync));
                    return;
                }

                Logger.WriteLog(
                    $"[LanScanner] 스캔 시작: {targets.Count}개 IP, port={port}, "
                    + $"TcpTimeout={TcpConnectTimeoutMs}ms, HealthTimeout={HealthHttpTimeoutMs}ms, Parallel={MaxParallelism}",
                    nameof(ScanAsync));

                int portOpenCount = 0;
                int healthOkCount = 0;
                // This caps in-flight TCP probes at MaxParallelism. Worked number: one /24 gives
                // 253 targets; 253 / 32 rounds up to 8 waves, and 8 × 1.5 s is about 12 s if every
                // probe times out. Health checks run outside the semaphore and are not capped.
                var semaphore = new SemaphoreSlim(MaxParallelism);
                try
                {
                    var healthTasks = new List<Task>();
                    var healthTasksLock = new object();

                    var scanTasks = targets.Select(async ip =>
                    {
                        // On cancellation WaitAsync throws before acquiring a slot, so the
                        // finally's Release is never reached for a slot that was not taken. The
                        // exception surfaces from the WhenAll below.
                        await semaphore.WaitAsync(token).ConfigureAwait(false);
                        try
                        {
                            if (token.IsCancellationRequested) return;

                            bool tcpOk = await TryTcpConnectAsync(ip, port, token).ConfigureAwait(false);
                            if (!tcpOk) return;

                            Interlocked.Increment(ref portOpenCount);
                            SafeInvoke(onPortOpen, ip);

                            // The health check is started and not awaited here, so the slot is
                            // released right after the TCP probe. A slow HTTP endpoint therefore
                            // never holds back the sweep.
                            var healthTask = VerifyHealthAndNotifyAsync(
                                ip,
                                port,
                                ok =>
                                {
                                    if (ok) Interlocked.Increment(ref healthOkCount);
                                    onHealthVerified(ip);
                                },
                                token,
                                healthPath);
                            // Worker lambdas run in parallel, so the list needs its own lock.
                            lock (healthTasksLock) { healthTasks.Add(healthTask); }
                        }
                        finally
                        {
                            semaphore.Release();
                        }
                    }).ToArray();

                    // 2a. 1차 sweep 완료 대기 (헬스 체크는 fire-and-forget 으로 누적)
                    try
                    {
                        // Cancellation is swallowed here so that already-started health tasks are
                        // still awaited below before the semaphore is disposed.
                        await Task.WhenAll(scanTasks).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        // 취소됨 — 진행 중인 헬스 태스크까지 정리 후 종료
                    }

                    // 2b. 누적된 헬스 태스크 정리 (1.5s tcp wait 후 fire한 것들 까지)
                    Task[] healthTasksSnapshot;
                    lock (healthTasksLock)
                    {
                        // Each task adds its health task before it completes. Once the WhenAll
                        // above returns, no more adds can happen, so this snapshot is complete.
                        healthTasksSnapshot = healthTasks.ToArray();
                    }

                    try
                    {
                        // VerifyHealthAndNotifyAsync catches all its own exceptions, so this await
                        // mainly waits for them to finish.
                        await Task.WhenAll(healthTasksSnapshot).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        // 일부 healthcheck 태스크가 취소됨 — 무시
                    }

                    Logger.WriteLog(
                        $"[LanScanner] 스캔 종료: port OPEN={portOpenCount}, health PASS={healthOkCount}",
                        nameof(ScanAsync));
                }
                finally
                {
                    // Disposal happens only after both WhenAll calls, because no worker may still
                    // call Release.
                    semaphore.Dispose();
                }
            }
            finally
            {
                lock (_scanLock)
                {
                    // 새 스캔이 시작되었으면 null 해제하지 않음
                    if (_currentCts == linkedCts) _currentCts = null;
                }
                // linkedCts is disposed outside the lock. It is always this scan's own source,
                // even when a newer scan has already replaced _currentCts.
                linkedCts.Dispose();
            }
        }

        /// <summary>
        /// 활성 NIC(Up + 비-Loopback + 비-Tunnel)의 <b>Default Gateway 가 있는</b> IPv4 /24 서브넷만
        /// 스캔 대상으로 한다. Hyper-V vEthernet / Docker / VPN / WSL 같은 가상·내부 NIC 는
        /// 게이트웨이가 없으므로 자연스럽게 제외된다(스캔 시간 낭비·오탐 방지).
        /// 나머지 UnicastAddresses 를 /24 단위로 묶어 대상 IP 를 만든다.
        /// linkLocal(169.254.x.x) 은 명시적으로 스킵한다.
        /// subnetSummary — 진단용 문자열 (스캔된 서브넷 CIDR 및 제외된 NIC 목록).
        /// </summary>
        private static List<string> EnumerateScanTargets(out string subnetSummary)
        {
            // This set removes duplicates when two NICs or addresses fall in the same /24, so each
            // IP is probed once.
            var unique = new HashSet<string>(StringComparer.Ordinal);
            var subnets = new List<string>();          // CIDR 형식 (실제 스캔된 것)
            var skipped = new List<string>();          // gateway 없어 제외된 활성 NIC

            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up) continue;
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel) continue;

                // AddressFamily == InterNetwork 로 IPv4 만 확인 후 단순 Any 체크.
                // Default Gateway 가 없는 활성 NIC(Hyper-V vEthernet 가상 NIC,
                // Docker, VPN, WSL 등) 는 스캔 대상에서 제외한다. 이 NIC 들은 자체 /24 IP 도 가지고 있어,
                // 게이트웨이 필터 없이는 의미 없는 시간 소모 + 진단 로그 혼란(예: vEthernet
                // 172.x ↔ POS 실제 LAN 192.x 불일치) 을 일으킨다. IPv4 default gateway 가 정상적으로
                // 잡히는 NIC 만 스캔한다.
                IPInterfaceProperties props;
                try
                {
                    props = nic.GetIPProperties();
                }
                catch
                {
                    // A NIC whose properties cannot be read is skipped and is not listed in the
                    // summary.
                    continue;
                }
                bool hasV4DefaultGateway = props.GatewayAddresses.Any(g =>
                    g.Address != null
                    && g.Address.AddressFamily == AddressFamily.InterNetwork
                    && !g.Address.Equals(IPAddress.Any));
                if (!hasV4DefaultGateway)
                {
                    skipped.Add(nic.Name + "(no-gw)");
                    continue;
                }

                var subnetAddresses = new List<string>();
                foreach (var uni in props.UnicastAddresses)
                {
                    if (uni.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                    var bytes = uni.Address.GetAddressBytes();
                    if (bytes.Length != 4) continue;
                    // IPv4 link-local 169.254.0.0/16 은 "게이트웨이 없는 내부 통신 전용" 주소.
                    // 공유기는 일반 사설 IP(192.168.x.x 등)를 가지므로 169.254 는
                    // 의도치 않은 매칭만 유발하므로 명시적으로 제외한다.
                    if (bytes[0] == 169 && bytes[1] == 254) continue;
                    // 방어: bytes[0]==0 은 비정상 케이스
                    if (bytes[0] == 0) continue;
                    var subnet = $"{bytes[0]}.{bytes[1]}.{bytes[2]}.0/24";
                    subnetAddresses.Add($"{nic.Name}={uni.Address}→{subnet}");
                    // The loop runs 1..254, so the network (.0) and broadcast (.255) addresses of
                    // the /24 are never probed.
                    for (int i = 1; i <= 254; i++)
                    {
                        if (i == bytes[3]) continue; // 자기 IP 제외
                        var ip = $"{bytes[0]}.{bytes[1]}.{bytes[2]}.{i}";
                        unique.Add(ip);
                    }
                }
                subnets.AddRange(subnetAddresses);
            }

            // With no scannable subnet, the skipped NIC list is not included in the summary.
            subnetSummary = subnets.Count > 0
                ? string.Join(", ", subnets) + (skipped.Count > 0 ? $" / skipped: {string.Join(",", skipped)}" : "")
                : "(스캔 대상 NIC 없음 — Default Gateway 보유 NIC 미발견)";
            // Order is not guaranteed because the list is built from a HashSet.
            return unique.ToList();
        }

        /// <summary>
        /// TcpClient 기반 TCP 연결 시도 (TcpConnectTimeoutMs 타임아웃).
        /// OperationCanceledException 은 외부 취소일 때 재전파. 그 외 예외/타임아웃은 false 반환.
        /// </summary>
        private static async Task<bool> TryTcpConnectAsync(string ip, int port, CancellationToken ct)
        {
            using (var tcp = new TcpClient())
            using (var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // The timeout token is linked to ct. That lets the catch below tell an external
                // cancel, which is rethrown, from the 1.5 s timeout, which returns false.
                timeoutCts.CancelAfter(TcpConnectTimeoutMs);
                try
                {
                    await tcp.ConnectAsync(IPAddress.Parse(ip), port, timeoutCts.Token).ConfigureAwait(false);
                    return tcp.Connected;
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    throw;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 헬스 체크(HTTP GET {healthPath})는 fire-and-forget으로 실행되므로 try-catch 필수
        /// 미처리 예외가 ScanAsync 전체로 전파되는 것을 방지
        /// </summary>
        private static async Task VerifyHealthAndNotifyAsync(
            string ip,
            int port,
            Action<bool> onResult,
            CancellationToken ct,
            string healthPath)
        {
            try
            {
                using (var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    // The 3 s limit covers both the GET and the body read below, because both use
                    // timeoutCts.
                    timeoutCts.CancelAfter(HealthHttpTimeoutMs);
                    var url = $"http://{ip}:{port}{healthPath}";
                    using (var response = await _httpClient.GetAsync(url, timeoutCts.Token).ConfigureAwait(false))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            Logger.WriteLog($"[LanScanner] health {ip} → HTTP {(int)response.StatusCode}", nameof(VerifyHealthAndNotifyAsync));
                            return;
                        }

                        var body = await response.Content.ReadAsStringAsync(timeoutCts.Token).ConfigureAwait(false);
                        // An empty body counts as a failed check but produces no log line.
                        if (string.IsNullOrWhiteSpace(body)) return;

                        bool isPickupAgent;
                        try
                        {
                            var health = JObject.Parse(body);
                            // A pass requires a JSON object whose "ok" field is true. A missing
                            // "ok" or ok=false quietly fails. A non-object body makes Parse throw
                            // and is handled by the catch.
                            isPickupAgent = health["ok"]?.Value<bool>() == true;
                        }
                        catch
                        {
                            // JSON 파싱 실패 → 응답 형식이 다름 → IP 전파 보류
                            return;
                        }

                        if (!isPickupAgent) return;

                        Logger.WriteLog($"[LanScanner] health PASS: {ip}", nameof(VerifyHealthAndNotifyAsync));
                        SafeInvokeBool(onResult, true);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // 타임아웃 또는 취소 → 무음
            }
            catch (Exception ex)
            {
                Logger.WriteLog($"[LanScanner] health 검증 실패 {ip}: {ex.Message}", nameof(VerifyHealthAndNotifyAsync));
            }
        }

        /// <summary>
        /// 사용자 콜백(UI 마샬링 등) 예외가 fire-and-forget Task로 전파되는 것을 차단
        /// </summary>
        private static void SafeInvokeBool(Action<bool> callback, bool value)
        {
            try
            {
                // Exceptions are logged and not rethrown, so a faulting UI callback cannot fault
                // the health task awaited by ScanAsync.
                callback(value);
            }
            catch (Exception ex)
            {
                Logger.WriteLog($"[LanScanner] 콜백 예외: {ex.Message}", nameof(SafeInvokeBool));
            }
        }

        /// <summary>
        /// 사용자 콜백이 UI 스레드 마샬링 중 예외를 던져도
        /// 워커 스레드 진행이 끊기지 않도록 보호
        /// </summary>
        private static void SafeInvoke(Action<string> callback, string ip)
        {
            try
            {
                // Same reasoning applies here: a throwing onPortOpen must not abort the probe loop
                // for the remaining IPs.
                callback(ip);
            }
            catch (Exception ex)
            {
                Logger.WriteLog($"[LanScanner] 콜백 예외 {ip}: {ex.Message}", nameof(SafeInvoke));
            }
        }
    }
}
