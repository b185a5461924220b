/*
 * Sends HTTP requests to a pickup agent whose base URL is set by Configure: JSON POSTs to
 * register, cancel and complete orders, JSON GETs for health, firmware status, firmware info and
 * active orders, and one multipart firmware upload. Configure must run first; until _baseUrl is
 * set, each request method logs and returns false, null or a failure response without calling the
 * network. Inside each request, HTTP error statuses, exceptions and cancellations become false,
 * null or a FirmwareUploadResponse with an Error code, and are logged. Small requests use the
 * five-second client and the upload uses the five-minute client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PosAgent.Core.Utils;
using PosAgent.Models.Pickup;

namespace PosAgent.Services.Pickup
{
    /// <summary>
    /// Instances built with the parameterless constructor share the two static clients and their
    /// connection pools. Each instance keeps its own _baseUrl.
    /// </summary>
    public class PickupHttpClient : IPickupHttpClient
    {
        // 공유 정적 인스턴스 — 콜마다 new HttpClient 시 소켓 고갈 방지
        private static readonly HttpClient _sharedHttpClient = CreateHttpClient();
        // 펌웨어는 수 MB~수 GB 업로드(느린 매장망/HDD 수신)가 가능하므로 5초
        // 공통 _httpClient 와 별도의 장시간 타임아웃 인스턴스를 쓴다(정상-대용량 진행을 Timeout 으로
        // 중단하지 않기 위해 상한 완화). 응답은 작은 JSON 읽기라 기존 공통 클라이언트 재사용.
        private static readonly HttpClient _sharedFirmwareHttpClient = CreateFirmwareHttpClient();

        /// <summary>
        /// Carries every JSON GET and POST. Only the upload goes through _firmwareHttpClient, so
        /// its long timeout never applies to small requests.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly HttpClient _firmwareHttpClient;
        /// <summary>
        /// Empty until Configure runs. Each request method checks for the empty string and stops
        /// before sending.
        /// </summary>
        private string _baseUrl = string.Empty;

        /// <summary>
        /// Character cap on response bodies written to the log, used by PostJsonAsync and TrimBody.
        /// For example, a 1,200-character body logs its first 500 characters followed by
        /// ...(truncated).
        /// </summary>
        private const int FailBodyLogMax = 500;

        // 공통: 일반 가벼운 JSON 요청용(5초)
        private static HttpClient CreateHttpClient()
        {
            // This timeout bounds each GetAsync and PostAsync on the client. Once it passes, the
            // call throws, and the request methods catch that and report false or null.
            return new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(5)
            };
        }

        // 펌웨어 업로드 전용: 대형 파일은 느린 망/HDD 수신을 위해 충분히 길게.
        private static HttpClient CreateFirmwareHttpClient()
        {
            // Five minutes bounds the whole upload, including sending the stream. A slower
            // transfer ends in UploadFirmwareAsync's general catch with Error "exception", not
            // "cancelled", because the caller's token was not cancelled.
            return new HttpClient
            {
                Timeout = TimeSpan.FromMinutes(5)
            };
        }

        /// <summary>
        /// Reuses the static clients, so constructing an instance creates no HttpClient.
        /// </summary>
        public PickupHttpClient()
            : this(_sharedHttpClient, _sharedFirmwareHttpClient)
        {
        }

        /// <summary>
        /// Lets callers supply their own clients, for example with other timeouts. A null argument
        /// for either client throws ArgumentNullException.
        /// </summary>
        public PickupHttpClient(HttpClient httpClient, HttpClient firmwareHttpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _firmwareHttpClient = firmwareHttpClient ?? throw new ArgumentNullException(nameof(firmwareHttpClient));
        }

        public void Configure(string host, int port, bool useSecure)
        {
            var scheme = useSecure ? "https" : "http";
            _baseUrl = $"{scheme}://{host}:{port}";
        }

        /// <summary>
        /// ctx is used only for log lines. request must not be null, because OrderNo is read
        /// outside PostJsonAsync's try block.
        /// </summary>
        public async Task<bool> PostRegisterAsync(PickupRegisterRequest request)
        {
            // [Forensic] POST 성공 시 orderNo/items 추적 — 픽업 복구/재등록 경로 검증용
            var ctx = $"orderNo={request.OrderNo} items={request.ItemCount}";
            return await PostJsonAsync("/pickup/orders", request, ctx);
        }

        public async Task<bool> PostCancelAsync(string orderNo)
        {
            // A null or empty orderNo is rejected before any request, since it would produce the
            // path /pickup/orders//cancel.
            if (string.IsNullOrEmpty(orderNo))
            {
                Logger.WriteLog("[PickupHttp] PostCancelAsync: orderNo 비어있음", nameof(PostCancelAsync));
                return false;
            }
            // Escaping keeps characters such as '/' or '?' in an order number from changing the
            // path. For example, A/1 becomes A%2F1.
            var path = "/pickup/orders/" + Uri.EscapeDataString(orderNo) + "/cancel";
            // The anonymous object serializes to {}, so the body is an empty JSON object.
            return await PostJsonAsync(path, new { }, context: $"orderNo={orderNo}");
        }

        public async Task<bool> PostCompleteAsync(string orderNo, string by)
        {
            if (string.IsNullOrEmpty(orderNo))
            {
                Logger.WriteLog("[PickupHttp] PostCompleteAsync: orderNo 비어있음", nameof(PostCompleteAsync));
                return false;
            }
            // A null or empty value falls back to "manual", so the query string is always present,
            // for example ?by=manual.
            var byValue = string.IsNullOrEmpty(by) ? "manual" : by;
            var path = "/pickup/orders/" + Uri.EscapeDataString(orderNo) + "/complete?by=" + Uri.EscapeDataString(byValue);
            return await PostJsonAsync(path, new { }, context: $"orderNo={orderNo} by={byValue}");
        }

        public async Task<bool> GetHealthAsync()
        {
            if (string.IsNullOrEmpty(_baseUrl))
            {
                Logger.WriteLog("[PickupHttp] GetHealthAsync: baseUrl 미설정", nameof(GetHealthAsync));
                return false;
            }

            try
            {
                // Any 2xx status counts as healthy and the body is never read. A timeout or
                // transport error lands in the catch and returns false.
                using var response = await _httpClient.GetAsync(_baseUrl + "/pickup/health");
                var ok = response.IsSuccessStatusCode;
                Logger.WriteLog($"[PickupHttp] GET /pickup/health → {(int)response.StatusCode} ({(ok ? "OK" : "FAIL")})", nameof(GetHealthAsync));
                return ok;
            }
            catch (Exception ex)
            {
                Logger.WriteLog($"[PickupHttp] GET /pickup/health 실패: {ex.Message}", nameof(GetHealthAsync));
                return false;
            }
        }

        // CMS UI(PickupPanel)가 사용하는 detailed 파서 — agent-build/ VERSION·uptimeMs·
        // ordersCount 등. PickupHealthMonitor가 사용하는 GetHealthAsync(bool)와 별도 메서드라 영향 분리.
        public async Task<PickupHealthResponse> GetHealthDetailedAsync()
        {
            if (string.IsNullOrEmpty(_baseUrl))
            {
                Logger.WriteLog("[PickupHttp] GetHealthDetailedAsync: baseUrl 미설정", nameof(GetHealthDetailedAsync));
                return null;
            }

            try
            {
                using (var response = await _httpClient.GetAsync(_baseUrl + "/pickup/health"))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Logger.WriteLog($"[PickupHttp] GET /pickup/health detailed → {(int)response.StatusCode} (FAIL)", nameof(GetHealthDetailedAsync));
                        return null;
                    }

                    var body = await response.Content.ReadAsStringAsync();
                    // Apart from the error paths, the result can also be null when the body is
                    // empty. A body that is not valid JSON throws and is logged by the catch
                    // below.
                    return JsonConvert.DeserializeObject<PickupHealthResponse>(body);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog($"[PickupHttp] GET /pickup/health detailed 실패: {ex.Message}", nameof(GetHealthDetailedAsync));
                return null;
            }
        }

        /// <summary>
        /// [Forensic] context 에 orderNo 를 박아 POST 호출/응답을 추적한다.
        /// </summary>
        private async Task<bool> PostJsonAsync(string path, object payload, string context = null)
        {
            // ctxSuffix is appended to every log line of this call so a POST can be matched to its
            // order. An empty context adds nothing.
            var ctxSuffix = string.IsNullOrEmpty(context) ? string.Empty : " " + context;
            if (string.IsNullOrEmpty(_baseUrl))
            {
                Logger.WriteLog($"[PickupHttp] POST {path}: baseUrl 미설정" + ctxSuffix, nameof(PostJsonAsync));
                return false;
            }

            try
            {
                var json = JsonConvert.SerializeObject(payload);
                using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                {
                    // An error status does not throw here. Only transport errors and the client
                    // timeout reach the outer catch.
                    using (var response = await _httpClient.PostAsync(_baseUrl + path, content))
                    {
                        var ok = response.IsSuccessStatusCode;
                        if (ok)
                        {
                            Logger.WriteLog($"[PickupHttp] POST {path} → {(int)response.StatusCode} (OK){ctxSuffix}", nameof(PostJsonAsync));
                        }
                        else
                        {
                            // body 선독 + FAIL 시 body 로깅(bounded) — 이전에는 body 를
                            // 읽지도 않아 상태코드만 남겨 실패 원인(왜 500 인지)을 알 수 없었다.
                            var body = string.Empty;
                            // The body read has its own try, so a read failure still logs the
                            // status code and returns ok.
                            try
                            {
                                body = await response.Content.ReadAsStringAsync();
                                if (body.Length > FailBodyLogMax) body = body.Substring(0, FailBodyLogMax) + "...(truncated)";
                            }
                            catch (Exception readEx)
                            {
                                body = "(body read fail: " + readEx.Message + ")";
                            }
                            Logger.WriteLog($"[PickupHttp] POST {path} → {(int)response.StatusCode} (FAIL){ctxSuffix} body={body}", nameof(PostJsonAsync));
                        }
                        // Callers learn only success or failure. The body is logged on failure but
                        // never returned.
                        return ok;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog($"[PickupHttp] POST {path} 실패{ctxSuffix}: {ex.Message}", nameof(PostJsonAsync));
                return false;
            }
        }

        /// <summary>
        /// 펌웨어 업로드 — multipart/form-data.
        ///   필드: file(binary) + sha256(string) + targetVersion(string)
        /// 진행률 콜백은 시작 시 0, 응답 수신 후 total 로 호출된다.
        /// 완료 진행률은 응답을 받은 경로에서만 보고되며, 취소/예외 시에는 보고하지 않는다.
        /// </summary>
        public async Task<FirmwareUploadResponse> UploadFirmwareAsync(
            Stream firmwareStream,
            string fileName,
            string sha256,
            string targetVersion,
            Action<long, long> onProgress,
            CancellationToken ct = default(CancellationToken))
        {
            if (string.IsNullOrEmpty(_baseUrl))
            {
                Logger.WriteLog("[PickupHttp] UploadFirmwareAsync: baseUrl 미설정", nameof(UploadFirmwareAsync));
                return new FirmwareUploadResponse { Ok = false, Error = "base_url_missing", Message = "baseUrl 미설정" };
            }
            if (firmwareStream == null)
            {
                return new FirmwareUploadResponse { Ok = false, Error = "missing_field", Message = "firmwareStream null" };
            }

            var ctx = $"file={fileName} target={targetVersion} sha256={SafePrefix(sha256, 12)}";

            try
            {
                // total stays -1 when the stream cannot seek or Length throws, and progress
                // callbacks then receive -1 as the total.
                long total = -1;
                try { total = firmwareStream.CanSeek ? firmwareStream.Length : -1; } catch { /* no-op */ }

                // 초기 진행률 통지 (0%)
                SafeProgress(onProgress, 0, total);

                using (var multipart = new MultipartFormDataContent())
                {
                    var fileContent = new StreamContent(firmwareStream);
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    // A null or empty fileName is sent as firmware.tar.gz.
                    multipart.Add(fileContent, "file", string.IsNullOrEmpty(fileName) ? "firmware.tar.gz" : fileName);
                    // A null sha256 or targetVersion is sent as an empty field, not omitted.
                    multipart.Add(new StringContent(sha256 ?? string.Empty), "sha256");
                    multipart.Add(new StringContent(targetVersion ?? string.Empty), "targetVersion");

                    // 업로드는 long-running 이므로 길이 완화된 전용 인스턴스(_firmwareHttpClient,
                    // 5분 캡)를 쓴다. CancellationToken 은 취소 시 리소스 정리용으로 전달.
                    using (var response = await _firmwareHttpClient.PostAsync(_baseUrl + "/pickup/firmware/upload", multipart, ct))
                    {
                        // A failed read leaves body empty, which leads to the status-only response
                        // below. After the response arrives, progress is reported as (total,
                        // total), or (0, -1) when the length is unknown, even for an error status.
                        // For example, a 10,000-byte stream reports (0, 10000) and then (10000,
                        // 10000).
                        var body = string.Empty;
                        try
                        {
                            body = await response.Content.ReadAsStringAsync();
                        }
                        catch
                        {
                            // 응답 본문 읽기 실패해도 status code 우선
                        }

                        // 응답 수신 경로에서만 100% 완료 선언
                        SafeProgress(onProgress, total > 0 ? total : 0, total);

                        var status = (int)response.StatusCode;
                        Logger.WriteLog($"[PickupHttp] POST /pickup/firmware/upload → {status} {ctx}", nameof(UploadFirmwareAsync));

                        FirmwareUploadResponse parsed = null;
                        if (!string.IsNullOrEmpty(body))
                        {
                            try
                            {
                                parsed = JsonConvert.DeserializeObject<FirmwareUploadResponse>(body);
                            }
                            catch (Exception pex)
                            {
                                Logger.WriteLog($"[PickupHttp] firmware upload 응답 파싱 실패: {pex.Message} body={TrimBody(body)}", nameof(UploadFirmwareAsync));
                            }
                        }

                        // A body that deserializes is returned as-is even for an error status, so
                        // the server's own Ok, Error and Message take precedence. Otherwise, a 502
                        // with an HTML body gives Ok=false, Error=http_502 and a Message holding
                        // the first 500 characters.
                        if (parsed != null) return parsed;

                        // 파싱 실패 시 status code 로 합성
                        return new FirmwareUploadResponse
                        {
                            Ok = response.IsSuccessStatusCode,
                            Error = response.IsSuccessStatusCode ? null : $"http_{status}",
                            Message = response.IsSuccessStatusCode ? null : TrimBody(body)
                        };
                    }
                }
            }
            // Only the caller's token makes a cancellation; the client's five-minute timeout is a
            // failure and goes to the catch below.
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                Logger.WriteLog($"[PickupHttp] UploadFirmwareAsync 취소됨 {ctx}", nameof(UploadFirmwareAsync));
                return new FirmwareUploadResponse { Ok = false, Error = "cancelled", Message = "업로드 취소됨" };
            }
            catch (Exception ex)
            {
                // Also reached by the five-minute client timeout and by errors from the stream
                // while it is being sent.
                Logger.WriteLog($"[PickupHttp] UploadFirmwareAsync 실패 {ctx}: {ex.Message}", nameof(UploadFirmwareAsync));
                return new FirmwareUploadResponse { Ok = false, Error = "exception", Message = ex.Message };
            }
        }

        /// <summary>
        /// Returns null on a missing base URL, an error status, cancellation, timeout or unparsable
        /// JSON.
        /// </summary>
        public async Task<FirmwareStatusResponse> GetFirmwareStatusAsync(CancellationToken ct = default(CancellationToken))
        {
            return await GetJsonAsync<FirmwareStatusResponse>("/pickup/firmware/status", ct);
        }

        public async Task<FirmwareInfoResponse> GetFirmwareInfoAsync(CancellationToken ct = default(CancellationToken))
        {
            return await GetJsonAsync<FirmwareInfoResponse>("/pickup/firmware/info", ct);
        }

        /// <summary>
        /// A null result means failure, while an empty list means the agent reported no active
        /// orders.
        /// </summary>
        public async Task<List<PickupActiveOrder>> GetActiveOrdersAsync(CancellationToken ct = default(CancellationToken))
        {
            return await GetJsonAsync<List<PickupActiveOrder>>("/pickup/orders/active", ct);
        }

        /// <summary>
        /// The class constraint lets every failure path return null. ct is passed only to GetAsync,
        /// not to the body read.
        /// </summary>
        private async Task<T> GetJsonAsync<T>(string path, CancellationToken ct) where T : class
        {
            if (string.IsNullOrEmpty(_baseUrl))
            {
                Logger.WriteLog("[PickupHttp] GET " + path + ": baseUrl 미설정", nameof(GetJsonAsync));
                return null;
            }

            try
            {
                using (var response = await _httpClient.GetAsync(_baseUrl + path, ct))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Logger.WriteLog($"[PickupHttp] GET {path} → {(int)response.StatusCode} (FAIL)", nameof(GetJsonAsync));
                        return null;
                    }

                    var body = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<T>(body);
                }
            }
            catch (OperationCanceledException)
            {
                // Reached both when ct is cancelled and when the five-second client timeout fires,
                // because both surface as OperationCanceledException. The log says cancelled in
                // either case.
                Logger.WriteLog("[PickupHttp] GET " + path + " 취소됨", nameof(GetJsonAsync));
                return null;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("[PickupHttp] GET " + path + " 실패: " + ex.Message, nameof(GetJsonAsync));
                return null;
            }
        }

        /// <summary>
        /// Uses the same 500-character cap as PostJsonAsync's failure log. Null or empty input
        /// gives an empty string.
        /// </summary>
        private static string TrimBody(string body)
        {
            if (string.IsNullOrEmpty(body)) return string.Empty;
            return body.Length > FailBodyLogMax ? body.Substring(0, FailBodyLogMax) + "...(truncated)" : body;
        }

        /// <summary>
        /// A null callback is skipped. Exceptions from the callback are logged and swallowed so
        /// that progress reporting cannot abort the upload.
        /// </summary>
        private static void SafeProgress(Action<long, long> cb, long uploaded, long total)
        {
            if (cb == null) return;
            try { cb(uploaded, total); }
            catch (Exception ex)
            {
                Logger.WriteLog($"[PickupHttp] upload progress 콜백 예외(무시): {ex.Message}", nameof(SafeProgress));
            }
        }

        /// <summary>
        /// For example, a 64-character hex hash is logged as its first 12 characters. Shorter
        /// strings are returned whole, and null becomes empty.
        /// </summary>
        private static string SafePrefix(string s, int n)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            return s.Length > n ? s.Substring(0, n) : s;
        }
    }
}
