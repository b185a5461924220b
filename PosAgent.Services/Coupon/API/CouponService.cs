/*
 * Wraps the backend's coupon endpoints; each method builds a URL under the configured base URL and
 * attaches a bearer token and a project-ID header taken from the constructor. It serializes its
 * payload with Newtonsoft.Json and hands the call to ApiHelper.RequestAsync. Project and token are
 * fixed per instance, so a refreshed token needs a new CouponService. Cancel, validate, use and
 * scan-only use are keyed by coupon number in the path, while history goes to one collection
 * endpoint with a request object built in place.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PosAgent.Core.App;
using PosAgent.Core.Utils;
using PosAgent.Models.Common;
using PosAgent.Models.Coupon;

namespace PosAgent.Services.Coupon.API
{
    /// <summary>
    /// クーポンAPI サービス実装
    /// </summary>
    public class CouponService : ICouponService
    {
        /// <summary>
        /// Sent unchanged in the project-ID header of every request; it is not checked for null or
        /// empty.
        /// </summary>
        private readonly string _projectId;
        private readonly string _accessToken;

        private string BaseUrl => AppConfig.BaseUrl;

        public CouponService(string projectId, string accessToken)
        {
            _projectId = projectId;
            _accessToken = accessToken;
        }

        /// <summary>
        /// クーポン使用処理 取消
        /// </summary>
        public async Task<ApiResponse<object>> PutUseCancelAsync(string couponNo, PutUseCancelCouponRequest request)
        {
            // couponNo must already be URL-safe: it is interpolated into the path without
            // escaping, so for example "A1/B" would add an extra path segment.
            var url = $"{BaseUrl}/v0/coupon/{couponNo}/use-cancel";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };
            var json = JsonConvert.SerializeObject(request);
            return await ApiHelper.RequestAsync<object>(url, json, "PUT", "json", headers, 10);
        }

        /// <summary>
        /// クーポン利用可否判定
        /// </summary>
        public async Task<ApiResponse<PostValidateCouponResponse>> PostValidateAsync(string couponNo, PostValidateCouponRequest request)
        {
            // Validation and use share the same header set; only the path suffix, HTTP verb and
            // response type differ between them.
            var url = $"{BaseUrl}/v0/coupon/{couponNo}/validate";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };
            var json = JsonConvert.SerializeObject(request);
            return await ApiHelper.RequestAsync<PostValidateCouponResponse>(url, json, "POST", "json", headers, 10);
        }

        /// <summary>
        /// クーポン使用処理
        /// </summary>
        public async Task<ApiResponse<PostUseCouponResponse>> PostUseAsync(string couponNo, PostUseCouponRequest request)
        {
            var url = $"{BaseUrl}/v0/coupon/{couponNo}/use";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };
            var json = JsonConvert.SerializeObject(request);
            return await ApiHelper.RequestAsync<PostUseCouponResponse>(url, json, "POST", "json", headers, 10);
        }

        /// <summary>
        /// スキャンのみ使用処理
        /// </summary>
        public async Task<ApiResponse<PostUseWithoutItemCouponResponse>> PostUseWithoutItemAsync(string couponNo, PostUseWithoutItemCouponRequest request)
        {
            var url = $"{BaseUrl}/v0/coupon/{couponNo}/use-without-item";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };
            var json = JsonConvert.SerializeObject(request);
            return await ApiHelper.RequestAsync<PostUseWithoutItemCouponResponse>(url, json, "POST", "json", headers, 10);
        }

        /// <summary>
        /// クーポン使用履歴取得
        /// </summary>
        public async Task<ApiResponse<GetCouponHistoryResponse>> GetHistoryAsync(string shopCode, string userSearchNo, int page, int size)
        {
            var url = $"{BaseUrl}/v0/coupons/history";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };
            // userSearchNo arrives already encrypted by CouponFacade. page and size are sent as
            // strings, so page 2 and size 20 serialize to
            // {"shopCode":"S1","userSearchNo":"…","page":"2","size":"20"}, with member names taken
            // from the anonymous type.
            var requestBody = new
            {
                shopCode,
                userSearchNo,
                page = page.ToString(),
                size = size.ToString()
            };
            var json = JsonConvert.SerializeObject(requestBody);
            // Sent with method GET and an empty format string instead of the "json" used by the
            // PUT and POST calls above.
            return await ApiHelper.RequestAsync<GetCouponHistoryResponse>(url, json, "GET", "", headers, 10);
        }
    }
}
