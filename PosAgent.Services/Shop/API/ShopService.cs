/*
 * Calls the shop REST endpoints under AppConfig.BaseUrl through ApiHelper.RequestAsync. Every
 * request carries a bearer token and a project-id header taken from the constructor. GET calls
 * send an empty body and an empty content type. PUT calls serialize the request with Json.NET and
 * pass "json". Results come back wrapped in ApiResponse<T>, and the shop code goes into the URL
 * path as given.
 */
using Newtonsoft.Json;
using PosAgent.Core.App;
using PosAgent.Core.Utils;
using PosAgent.Models.Common;
using PosAgent.Models.Shop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PosAgent.Services.Shop.API
{
    public class ShopService : IShopService
    {
        /// <summary>
        /// Being a property, this reads AppConfig.BaseUrl again on every request, not once at
        /// construction.
        /// </summary>
        private string BaseUrl => AppConfig.BaseUrl;

        private readonly string _projectId;
        private readonly string _accessToken;

        /// <summary>
        /// The token and project id are fixed for the life of the instance, so a different token
        /// needs a new ShopService.
        /// </summary>
        public ShopService(string projectId, string accessToken)
        {
            _projectId = projectId;
            _accessToken = accessToken;
        }

        public async Task<ApiResponse<GetShopResponse>> GetShopAsync(string shopCode)
        {
            string url = $"{BaseUrl}/v0/shop/{shopCode}";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };

            // The arguments are an empty body, the GET method, and an empty content type because
            // nothing is sent.
            return await ApiHelper.RequestAsync<GetShopResponse>(url, string.Empty, "GET", "", headers);
        }

        public async Task<ApiResponse<object>> PutOperatingStatusAsync(string shopCode, PutOperatingStatusRequest request)
        {
            string url = $"{BaseUrl}/v0/shop/{shopCode}/operating-status";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };

            string jsonBody = JsonConvert.SerializeObject(request);
            // The response body is not typed and comes back as object.
            return await ApiHelper.RequestAsync<object>(url, jsonBody, "PUT", "json", headers);
        }

        public async Task<ApiResponse<ShopScheduleSettingResponse>> GetShopScheduleSettingAsync(string shopCode)
        {
            string url = $"{BaseUrl}/v0/shop/{shopCode}/schedule-setting";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };

            return await ApiHelper.RequestAsync<ShopScheduleSettingResponse>(url, string.Empty, "GET", "", headers);
        }

        public async Task<ApiResponse<ShopScheduleSettingResponse>> PutShopScheduleSettingAsync(string shopCode, PutShopScheduleSettingRequest request)
        {
            string url = $"{BaseUrl}/v0/shop/{shopCode}/schedule-setting";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };

            string jsonBody = JsonConvert.SerializeObject(request);
            return await ApiHelper.RequestAsync<ShopScheduleSettingResponse>(url, jsonBody, "PUT", "json", headers);
        }

        public async Task<ApiResponse<DailySalesClosingResponse>> GetSalesClosingAsync(string shopCode, DateTime businessDate)
        {
            // InvariantCulture and the fixed pattern keep the query as four-digit year, month and
            // day whatever the machine culture is. The time of day is dropped.
            string businessDateStr = businessDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            // This call uses the v1 path, while the other calls here use v0.
            string url = $"{BaseUrl}/v1/shop/{shopCode}/sales-closing?businessDate={businessDateStr}";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };

            return await ApiHelper.RequestAsync<DailySalesClosingResponse>(url, string.Empty, "GET", "", headers);
        }
    }
}
