/*
 * Passes shop calls straight to IShopService and returns its ApiResponse unchanged. Only the
 * operating-status update does more work, wrapping a plain status string in a
 * PutOperatingStatusRequest.
 */
using PosAgent.Models.Common;
using PosAgent.Models.Shop;
using PosAgent.Services.Shop.API;
using System;
using System.Threading.Tasks;

namespace PosAgent.Services.Shop.Facade
{
    public class ShopFacade : IShopFacade
    {
        private readonly IShopService _shopService;

        public ShopFacade(IShopService shopService)
        {
            _shopService = shopService;
        }

        /// <summary>
        /// The call is awaited and returned as is, so service exceptions reach the caller
        /// unchanged.
        /// </summary>
        public async Task<ApiResponse<GetShopResponse>> GetShopAsync(string shopCode)
        {
            return await _shopService.GetShopAsync(shopCode);
        }

        public async Task<ApiResponse<object>> UpdateOperatingStatusAsync(string shopCode, string status)
        {
            // The status string is sent as given; it is not compared with any known values here.
            var req = new PutOperatingStatusRequest
            {
                ShopOperatingStatus = status
            };
            return await _shopService.PutOperatingStatusAsync(shopCode, req);
        }

        public async Task<ApiResponse<ShopScheduleSettingResponse>> GetShopScheduleSettingAsync(string shopCode)
        {
            return await _shopService.GetShopScheduleSettingAsync(shopCode);
        }

        public async Task<ApiResponse<ShopScheduleSettingResponse>> UpdateShopScheduleSettingAsync(string shopCode, PutShopScheduleSettingRequest request)
        {
            return await _shopService.PutShopScheduleSettingAsync(shopCode, request);
        }

        public async Task<ApiResponse<DailySalesClosingResponse>> GetSalesClosingAsync(string shopCode, DateTime businessDate)
        {
            return await _shopService.GetSalesClosingAsync(shopCode, businessDate);
        }
    }
}
