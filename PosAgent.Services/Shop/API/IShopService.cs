/*
 * Shop API contract keyed by shop code, where every call returns an ApiResponse with a typed
 * payload: shop lookup, operating status, schedule settings and sales closing.
 */
namespace PosAgent.Services.Shop.API
{
    using System;
    using System.Threading.Tasks;
    using PosAgent.Models.Common;
    using PosAgent.Models.Shop;

    public interface IShopService
    {
        Task<ApiResponse<GetShopResponse>> GetShopAsync(string shopCode);
        Task<ApiResponse<object>> PutOperatingStatusAsync(string shopCode, PutOperatingStatusRequest request);
        Task<ApiResponse<ShopScheduleSettingResponse>> GetShopScheduleSettingAsync(string shopCode);
        /// <summary>
        /// Returns the same response type as the schedule read.
        /// </summary>
        Task<ApiResponse<ShopScheduleSettingResponse>> PutShopScheduleSettingAsync(string shopCode, PutShopScheduleSettingRequest request);
        Task<ApiResponse<DailySalesClosingResponse>> GetSalesClosingAsync(string shopCode, DateTime businessDate);
    }
}
