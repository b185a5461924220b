using PosAgent.Models.Common;
using PosAgent.Models.Item;

namespace PosAgent.Services.Item.API
{
    /// <summary>
    /// 상품/카테고리 서비스 인터페이스
    /// </summary>
    public interface IItemService
    {
        /// <summary>
        /// 매장 상품 카테고리 및 상품 목록 조회 (옵션 그룹 미포함)
        /// </summary>
        /// <param name="shopCode">매장코드</param>
        /// <returns>카테고리/상품 목록</returns>
        Task<ApiResponse<GetCategoriesResponse>> GetCategoriesAsync(string shopCode);

        /// <summary>
        /// 매장 상품 카테고리 옵션 그룹 포함 조회
        /// </summary>
        /// <param name="shopCode">매장코드</param>
        /// <returns>카테고리/상품/옵션그룹 전체 목록</returns>
        Task<ApiResponse<ShopItemCategoriesWithOptionsResponse>> GetCategoriesWithOptionsAsync(string shopCode);

        /// <summary>
        /// 매장 상품 판매/품절/판매중지 상태 변경
        /// </summary>
        Task<ApiResponse<object>> PutItemsStatusAsync(string shopCode, PutItemsStatusRequest request);

        /// <summary>
        /// 옵션 그룹 판매 상태 변경
        /// </summary>
        Task<ApiResponse<object>> PutOptionsStatusAsync(string shopCode, PutOptionsStatusRequest request);
    }
}
