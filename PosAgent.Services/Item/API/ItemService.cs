/*
 * Calls the shop item-master endpoints: two GETs read categories, and categories with their items
 * and options, while two PUTs change item or option status in bulk. Every request carries the
 * bearer token and project ID fixed at construction. Each path sits under the shop code, which is
 * inserted without escaping.
 */
using System.Threading.Tasks;
using PosAgent.Core.App;
using PosAgent.Core.Utils;
using PosAgent.Models.Common;
using PosAgent.Models.Item;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PosAgent.Services.Item.API
{
    /// <summary>
    /// 商品マスタ検索APIのサービス実装
    /// </summary>
    public class ItemService : IItemService
    {
        private readonly string _projectId;
        private readonly string _accessToken;

        /// <summary>
        /// Read from AppConfig on every request, so a base URL change applies to the next call
        /// without rebuilding the service.
        /// </summary>
        private string BaseUrl => AppConfig.BaseUrl;

        public ItemService(string projectId, string accessToken)
        {
            _projectId = projectId;
            _accessToken = accessToken;
        }

        /// <summary>
        /// カテゴリ一覧取得
        /// </summary>
        public async Task<ApiResponse<GetCategoriesResponse>> GetCategoriesAsync(string shopCode)
        {
            var url = $"{BaseUrl}/v0/shops/{shopCode}/categories";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };
            // The read calls send string.Empty as the body with an empty format argument, while
            // the PUT calls below pass "json" with a serialized body.
            return await ApiHelper.RequestAsync<GetCategoriesResponse>(url, string.Empty, "GET", "", headers, 10);
        }

        /// <summary>
        /// カテゴリ商品一覧取得（オプション込み）
        /// </summary>
        public async Task<ApiResponse<ShopItemCategoriesWithOptionsResponse>> GetCategoriesWithOptionsAsync(string shopCode)
        {
            var url = $"{BaseUrl}/v0/shops/{shopCode}/categories/items";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };
            return await ApiHelper.RequestAsync<ShopItemCategoriesWithOptionsResponse>(url, string.Empty, "GET", "", headers, 10);
        }

        /// <summary>
        /// 商品ステータス一括変更
        /// </summary>
        public async Task<ApiResponse<object>> PutItemsStatusAsync(string shopCode, PutItemsStatusRequest request)
        {
            var url = $"{BaseUrl}/v0/shops/{shopCode}/items/status";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };
            var json = JsonConvert.SerializeObject(request);
            // The response is typed as object, so no result body is modeled for status changes;
            // the whole request object is serialized with Newtonsoft.Json.
            return await ApiHelper.RequestAsync<object>(url, json, "PUT", "json", headers, 10);
        }

        /// <summary>
        /// オプションステータス一括変更
        /// </summary>
        public async Task<ApiResponse<object>> PutOptionsStatusAsync(string shopCode, PutOptionsStatusRequest request)
        {
            var url = $"{BaseUrl}/v0/shops/{shopCode}/options/status";
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {_accessToken}" },
                { "Norvovex-Project-ID", _projectId }
            };
            var json = JsonConvert.SerializeObject(request);
            // Same shape as the item status call; only the "options" path segment differs.
            return await ApiHelper.RequestAsync<object>(url, json, "PUT", "json", headers, 10);
        }
    }
}
