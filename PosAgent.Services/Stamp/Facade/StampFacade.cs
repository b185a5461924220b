/*
 * Forwards stamp calls to the injected IStampService unchanged, except the history call, where
 * userSearchNo goes through the Encrypt utility before it reaches the service.
 */
using PosAgent.Models.Common;
using PosAgent.Models.Stamp;
using PosAgent.Services.Stamp.API;
using System.Threading.Tasks;


namespace PosAgent.Services.Stamp.Facade
{
    public class StampFacade : IStampFacade
    {
        private readonly IStampService _stampService;

        public StampFacade(IStampService stampService)
        {
            _stampService = stampService;
        }

        public async Task<ApiResponse<PostEarnStampResponse>> PostEarnStampAsync(PostEarnStampRequest request)
        {
            return await _stampService.PostEarnStampAsync(request);
        }

        public async Task<ApiResponse<PostCheckStampResponse>> PostCheckStampAsync(PostCheckStampRequest request)
        {
            return await _stampService.PostCheckStampAsync(request);
        }

        public async Task<ApiResponse<PostCancelStampResponse>> PostCancelStampAsync(PostCancelStampRequest request)
        {
            return await _stampService.PostCancelStampAsync(request);
        }

        public async Task<ApiResponse<GetStampHistoryResponse>> GetStampHistoryAsync(string shopCode, string userSearchNo, int page, int size)
        {
            // Callers pass userSearchNo before encryption; earn, check and cancel requests pass
            // through without any such step.
            return await _stampService.GetStampHistoryAsync(shopCode, Core.Utils.NorvovexUtil.Encrypt(userSearchNo), page, size);
        }
    }
}
