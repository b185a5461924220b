namespace PosAgent.Services.Shop.Facade
{
    using System;
    using System.Threading.Tasks;
    using PosAgent.Models.Common;
    using PosAgent.Models.Shop;

    /// <summary>
    /// Facade over shop calls; results keep the ApiResponse wrapper unchanged.
    /// </summary>
    public interface IShopFacade
    {
        /// <summary>
        /// 상점 정보 조회
        /// </summary>
        Task<ApiResponse<GetShopResponse>> GetShopAsync(string shopCode);

        /// <summary>
        /// 상점 운영 상태 변경
        /// </summary>
        Task<ApiResponse<object>> UpdateOperatingStatusAsync(string shopCode, string status);

        /// <summary>
        /// 상점 스케줄 설정 조회
        /// </summary>
        Task<ApiResponse<ShopScheduleSettingResponse>> GetShopScheduleSettingAsync(string shopCode);

        /// <summary>
        /// 상점 스케줄 설정 변경
        /// </summary>
        Task<ApiResponse<ShopScheduleSettingResponse>> UpdateShopScheduleSettingAsync(string shopCode, PutShopScheduleSettingRequest request);

        /// <summary>
        /// 영업(매출) 마감 조회
        /// </summary>
        Task<ApiResponse<DailySalesClosingResponse>> GetSalesClosingAsync(string shopCode, DateTime businessDate);
    }
}
