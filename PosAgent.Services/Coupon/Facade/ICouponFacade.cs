using System.Threading.Tasks;
using PosAgent.Models.Common;
using PosAgent.Models.Coupon;

namespace PosAgent.Services.Coupon.Facade
{
    /// <summary>
    /// クーポンAPI Facadeインターフェース
    /// </summary>
    public interface ICouponFacade
    {
        /// <summary>クーポン使用処理 取消</summary>
        Task<ApiResponse<object>> PutUseCancelAsync(string couponNo, PutUseCancelCouponRequest request);

        /// <summary>クーポン利用可否判定</summary>
        Task<ApiResponse<PostValidateCouponResponse>> PostValidateAsync(string couponNo, PostValidateCouponRequest request);

        /// <summary>クーポン使用処理</summary>
        Task<ApiResponse<PostUseCouponResponse>> PostUseAsync(string couponNo, PostUseCouponRequest request);

        /// <summary>スキャンのみ使用処理</summary>
        Task<ApiResponse<PostUseWithoutItemCouponResponse>> PostUseWithoutItemAsync(string couponNo, PostUseWithoutItemCouponRequest request);

        /// <summary>クーポン使用履歴取得</summary>
        Task<ApiResponse<GetCouponHistoryResponse>> GetHistoryAsync(string shopCode, string userSearchNo, int page, int size);
    }
}
