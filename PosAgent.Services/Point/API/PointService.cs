/*
 * Sends point use, earn and cancel requests, plus point history and balance queries, to the
 * backend's /v0 point endpoints through ApiHelper.RequestAsync. Each method builds the same two
 * headers, a Bearer token and a project-ID header, from values fixed at construction. The base URL
 * is read from AppConfig on every call. POST methods serialize the caller's request object with
 * Newtonsoft.Json. The two GET methods serialize an anonymous object with snake_case keys and pass
 * it as the body argument with an empty content type.
 */
using Newtonsoft.Json;
using PosAgent.Core.App;
using PosAgent.Core.Utils;
using PosAgent.Models.Common;
using PosAgent.Models.Point;
using System.Threading.Tasks;

namespace PosAgent.Services.Point.API
{
    public class PointService : IPointService
    {
        /// <summary>
        /// Stored as given with no null check, and sent as the project-ID header on every request.
        /// </summary>
        private readonly string _projectId;
        /// <summary>
        /// Readonly, so one instance always sends the same Bearer token; using a different token
        /// means constructing a new instance.
        /// </summary>
        private readonly string _accessToken;

        /// <summary>
        /// A property rather than a stored value, so a change to AppConfig.BaseUrl takes effect on
        /// the next call.
        /// </summary>
        private string BaseUrl => AppConfig.BaseUrl;

        public PointService(string projectId, string accessToken)
        {
            _projectId = projectId;
            _accessToken = accessToken;
        }

        /// <summary>
        /// The four POST methods differ only in path and request type. Each returns
        /// ApiResponse&lt;object&gt;, so the response body is not mapped to a typed model here.
        /// </summary>
        public async Task<ApiResponse<object>> PostUsePointAsync(PostUsePointRequest request)
        {
            var url = $"{BaseUrl}/v0/point/use";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };
            string jsonString = JsonConvert.SerializeObject(request);
            return await ApiHelper.RequestAsync<object>(url, jsonString, "POST", "json", headers);
        }

        public async Task<ApiResponse<object>> PostEarnPointAsync(PostEarnPointRequest request)
        {
            var url = $"{BaseUrl}/v0/point/earn";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };
            string jsonString = JsonConvert.SerializeObject(request);
            return await ApiHelper.RequestAsync<object>(url, jsonString, "POST", "json", headers);
        }

        public async Task<ApiResponse<object>> PostCancelUsePointAsync(PostCancelPointRequest request)
        {
            var url = $"{BaseUrl}/v0/point/cancel-use";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };
            string jsonString = JsonConvert.SerializeObject(request);
            return await ApiHelper.RequestAsync<object>(url, jsonString, "POST", "json", headers);
        }

        public async Task<ApiResponse<object>> PostCancelEarnPointAsync(PostCancelPointRequest request)
        {
            var url = $"{BaseUrl}/v0/point/cancel-earn";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };
            string jsonString = JsonConvert.SerializeObject(request);
            return await ApiHelper.RequestAsync<object>(url, jsonString, "POST", "json", headers);
        }

        public async Task<ApiResponse<GetPointHistoryResponse>> GetPointHistoryAsync(string shopCode, string userSearchNo, int page, int size)
        {
            var url = $"{BaseUrl}/v0/points/history";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };

            // page and size are sent as strings; for example, page 2 and size 20 become "2" and
            // "20". userSearchNo is sent exactly as received; PointFacade passes it through
            // Encrypt before calling.
            string jsonString = JsonConvert.SerializeObject(new
            {
                shop_code = shopCode,
                user_search_no = userSearchNo,
                page = page.ToString(),
                size = size.ToString()
            });
            return await ApiHelper.RequestAsync<GetPointHistoryResponse>(url, jsonString, "GET", "", headers);
        }

        public async Task<ApiResponse<GetPointBalanceResponse>> GetPointBalanceAsync(string shopCode, string userSearchNo)
        {
            var url = $"{BaseUrl}/v0/points/balance";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };

            // Same shape as the history query without page and size.
            string jsonString = JsonConvert.SerializeObject(new
            {
                shop_code = shopCode,
                user_search_no = userSearchNo,
            });
            return await ApiHelper.RequestAsync<GetPointBalanceResponse>(url, jsonString, "GET", "", headers);
        }
    }
}
