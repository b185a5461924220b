/*
 * Sends GET /health to a device at a base URL built by Configure and reports the result either as
 * a bool or as a parsed body. Both methods return false or null without sending anything until
 * Configure has run. Network errors, non-success codes and, for the detailed call, parse errors
 * also become false or null instead of exceptions. Instances made with the default constructor
 * share one static HttpClient with a 5-second timeout.
 */
using Newtonsoft.Json;
using PosAgent.Core.Utils;
using PosAgent.Models.Machine;

namespace PosAgent.Services.Machine
{
    /// <summary>
    /// 카드인식기 PC AgentApp HTTP 클라이언트 (기본 시스템 §4.2.1 health 만 사용).
    /// </summary>
    public class MachineHttpClient : IMachineHttpClient
    {
        private readonly HttpClient _httpClient;
        private static HttpClient CreateHttpClient()
            => new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        /// <summary>
        /// Every default-constructed instance, such as the probe in TestConnectionAsync, reuses the
        /// one shared HttpClient.
        /// </summary>
        public MachineHttpClient()
            : this(_sharedHttpClient)
        {
        }

        /// <summary>
        /// Empty until Configure runs; both GET methods check for this.
        /// </summary>
        private string _baseUrl = string.Empty;

        /// <summary>생성자</summary>
        public MachineHttpClient(HttpClient httpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>baseUrl 설정</summary>
        public void Configure(string host, int port, bool useSecure)
        {
            string scheme = useSecure ? "https" : "http";
            _baseUrl = $"{scheme}://{host}:{port}";
        }

        /// <summary>GET /health (200 → true, 그 외/예외 → false)</summary>
        public async Task<bool> GetHealthAsync()
        {
            if (string.IsNullOrEmpty(_baseUrl))
            {
                Logger.WriteLog("[MachineHttp] GetHealthAsync: baseUrl 미설정");
                return false;
            }

            try
            {
                HttpResponseMessage response = await _httpClient.GetAsync(_baseUrl + "/health");
                // Any 2xx status counts as healthy.
                bool ok = response.IsSuccessStatusCode;
                Logger.WriteLog($"[MachineHttp] GET /health → {(int)response.StatusCode} ({(ok ? "OK" : "FAIL")})");
                return ok;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("[MachineHttp] GET /health 실패: " + ex.Message);
                return false;
            }
        }

        /// <summary>GET /health — 본문 detailed 디코드 (200 + 파싱 성공 시).</summary>
        public async Task<MachineHealthResponse?> GetHealthDetailedAsync()
        {
            if (string.IsNullOrEmpty(_baseUrl))
            {
                Logger.WriteLog("[MachineHttp] GetHealthDetailedAsync: baseUrl 미설정");
                return null;
            }
            try
            {
                using HttpResponseMessage response = await _httpClient.GetAsync(_baseUrl + "/health");
                // Non-2xx responses give null without reading the body.
                if (!response.IsSuccessStatusCode)
                {
                    Logger.WriteLog($"[MachineHttp] GET /health detailed → {(int)response.StatusCode} (FAIL)");
                    return null;
                }
                string body = await response.Content.ReadAsStringAsync();
                // Malformed JSON throws and is caught below, which also gives null.
                return JsonConvert.DeserializeObject<MachineHealthResponse>(body);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("[MachineHttp] GET /health detailed 실패: " + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// A static field, so it is set up once before any default constructor uses it.
        /// </summary>
        private static readonly HttpClient _sharedHttpClient = CreateHttpClient();
    }
}
