/*
 * Forwards point operations to IPointService one-to-one, with one addition. The two read queries
 * pass userSearchNo through the utility's Encrypt method before forwarding, while the four write
 * requests are passed on unchanged.
 */
using PosAgent.Core.Utils;
using PosAgent.Models.Common;
using PosAgent.Models.Point;
using PosAgent.Services.Point.API;

namespace PosAgent.Services.Point.Facade
{
    public class PointFacade : IPointFacade
    {
        private readonly IPointService _pointService;
        /// <summary>
        /// No null check, so a null service fails only at the first forwarded call.
        /// </summary>
        public PointFacade(IPointService pointService)
        {
            _pointService = pointService;
        }

        public async Task<ApiResponse<object>> PostUsePointAsync(PostUsePointRequest request)
        {
            return await _pointService.PostUsePointAsync(request);
        }

        public async Task<ApiResponse<object>> PostEarnPointAsync(PostEarnPointRequest request)
        {
            return await _pointService.PostEarnPointAsync(request);
        }

        public async Task<ApiResponse<object>> PostCancelUsePointAsync(PostCancelPointRequest request)
        {
            return await _pointService.PostCancelUsePointAsync(request);
        }

        public async Task<ApiResponse<object>> PostCancelEarnPointAsync(PostCancelPointRequest request)
        {
            return await _pointService.PostCancelEarnPointAsync(request);
        }

        public async Task<ApiResponse<GetPointHistoryResponse>> GetPointHistoryAsync(string shopCode, string userSearchNo, int page, int size)
        {
            // Callers pass the plain number and it is transformed here; code that calls
            // PointService directly gets no such step.
            return await _pointService.GetPointHistoryAsync(shopCode, NorvovexUtil.Encrypt(userSearchNo), page, size);
        }

        public async Task<ApiResponse<GetPointBalanceResponse>> GetPointBalanceAsync(string shopCode, string userSearchNo)
        {
            return await _pointService.GetPointBalanceAsync(shopCode, NorvovexUtil.Encrypt(userSearchNo));
        }
    }
}
