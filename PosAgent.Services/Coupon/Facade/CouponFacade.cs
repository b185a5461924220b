/*
 * Forwards each coupon operation to the injected ICouponService and returns its response
 * unchanged. History lookups are the only call it alters: it encrypts the user search number
 * before the lookup is sent.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PosAgent.Core.App;
using PosAgent.Core.Utils;
using PosAgent.Models.Common;
using PosAgent.Models.Coupon;
using PosAgent.Services.Coupon.API;

namespace PosAgent.Services.Coupon.Facade
{
    /// <summary>
    /// クーポンAPI Facade実装
    /// </summary>
    public class CouponFacade : ICouponFacade
    {
        private readonly ICouponService _couponService;

        public CouponFacade(ICouponService couponService)
        {
            _couponService = couponService;
        }

        /// <summary>
        /// クーポン使用処理 取消
        /// </summary>
        public async Task<ApiResponse<object>> PutUseCancelAsync(string couponNo, PutUseCancelCouponRequest request)
        {
            // Pass-through only: nothing here catches exceptions, so any exception from the
            // service propagates straight to the caller.
            return await _couponService.PutUseCancelAsync(couponNo, request);
        }

        /// <summary>
        /// クーポン利用可否判定
        /// </summary>
        public async Task<ApiResponse<PostValidateCouponResponse>> PostValidateAsync(string couponNo, PostValidateCouponRequest request)
        {
            return await _couponService.PostValidateAsync(couponNo, request);
        }

        /// <summary>
        /// クーポン使用処理
        /// </summary>
        public async Task<ApiResponse<PostUseCouponResponse>> PostUseAsync(string couponNo, PostUseCouponRequest request)
        {
            return await _couponService.PostUseAsync(couponNo, request);
        }

        /// <summary>
        /// スキャンのみ使用処理
        /// </summary>
        public async Task<ApiResponse<PostUseWithoutItemCouponResponse>> PostUseWithoutItemAsync(string couponNo, PostUseWithoutItemCouponRequest request)
        {
            return await _couponService.PostUseWithoutItemAsync(couponNo, request);
        }

        /// <summary>
        /// クーポン使用履歴取得
        /// </summary>
        public async Task<ApiResponse<GetCouponHistoryResponse>> GetHistoryAsync(string shopCode, string userSearchNo, int page, int size)
        {
            // userSearchNo is passed through the utility's Encrypt method first, so CouponService
            // always receives the encrypted form. Callers must pass the plain value, or it would
            // be encrypted twice. Shop code, page and size pass through untouched.
            return await _couponService.GetHistoryAsync(shopCode, NorvovexUtil.Encrypt(userSearchNo), page, size);
        }
    }
}
