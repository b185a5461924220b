/*
 * Calls the stamp endpoints under BaseUrl: earn, check and cancel post a JSON-serialized request
 * model, while history sends shopCode, userSearchNo, page and size with GET. Each method builds
 * the same bearer-token and project-ID headers from the values given to the constructor and
 * returns the ApiResponse that ApiHelper.RequestAsync produces.
 */
using Newtonsoft.Json;
using PosAgent.Core.Utils;
using PosAgent.Models.Common;
using PosAgent.Models.Stamp;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace PosAgent.Services.Stamp.API
{
    public class StampService : IStampService
    {
        private readonly string _projectId;
        private readonly string _accessToken;

        /// <summary>
        /// Read on each call, so a change to AppConfig.BaseUrl applies to the next request.
        /// </summary>
        private string BaseUrl => Core.App.AppConfig.BaseUrl;

        /// <summary>
        /// Token and project ID stay fixed for the instance's life; using another token needs a new
        /// instance.
        /// </summary>
        public StampService(string projectId, string accessToken)
        {
            _projectId = projectId;
            _accessToken = accessToken;
        }

        /// <summary>
        /// 스탬프 적립 요청
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<ApiResponse<PostEarnStampResponse>> PostEarnStampAsync(PostEarnStampRequest request)
        {
            var url = $"{BaseUrl}/v0/stamp/earn";

            // The same two headers are built in all four methods; a change here has to be repeated
            // in each.
            var headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + _accessToken },
                { "Norvovex-Project-ID", _projectId }
            };

            // The request model is serialized by Newtonsoft.Json with default settings and sent
            // with the json format argument.
            var json = JsonConvert.SerializeObject(request);

            // 요청
            return await ApiHelper.RequestAsync<PostEarnStampResponse>(url, json, "POST", "json", headers, 10);
        }

        /// <summary>
        /// 적립 가능 확인
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<ApiResponse<PostCheckStampResponse>> PostCheckStampAsync(PostCheckStampRequest request)
        {
            // Check uses the same headers and call shape as earn; only the path and model types
            // differ.
            var url = $"{BaseUrl}/v0/stamp/check";

            var headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + _accessToken },
                { "Norvovex-Project-ID", _projectId }
            };

            var json = JsonConvert.SerializeObject(request);

            // 요청
            return await ApiHelper.RequestAsync<PostCheckStampResponse>(url, json, "POST", "json", headers, 10);
        }

        /// <summary>
        /// 스탬프 적립 취소
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<ApiResponse<PostCancelStampResponse>> PostCancelStampAsync(PostCancelStampRequest request)
        {
            // Cancel follows the same pattern, posting its request model to the cancel path.
            var url = $"{BaseUrl}/v0/stamp/cancel";

            var headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + _accessToken },
                { "Norvovex-Project-ID", _projectId }
            };

            var json = JsonConvert.SerializeObject(request);

            // 요청
            return await ApiHelper.RequestAsync<PostCancelStampResponse>(url, json, "POST", "json", headers, 10);
        }

        /// <summary>
        /// 누적 스탬프 내역 확인
        /// </summary>
        /// <param name="shopCode"></param>
        /// <param name="userSearchNo"></param>
        /// <param name="page"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public async Task<ApiResponse<GetStampHistoryResponse>> GetStampHistoryAsync(string shopCode, string userSearchNo, int page, int size)
        {
            // When called through StampFacade, userSearchNo arrives here already passed through
            // Encrypt.
            var url = $"{BaseUrl}/v0/stamps/history";

            var headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + _accessToken },
                { "Norvovex-Project-ID", _projectId }
            };

            // 쿼리 파라미터
            var query = new
            {
                shopCode = shopCode,
                userSearchNo = userSearchNo,
                page = page.ToString(),
                size = size.ToString(),
            };

            // page and size were turned into strings above, so the JSON holds them as text; the
            // object goes to ApiHelper with GET and an empty format argument instead of json.
            var json = JsonConvert.SerializeObject(
                query
            );

            // 요청
            return await ApiHelper.RequestAsync<GetStampHistoryResponse>(url, json, "GET", "", headers, 10);
        }
    }
}
