/*
 * Stamp facade exposing the same earn, check, cancel and history calls as IStampService, with
 * identical request and response types.
 */
namespace PosAgent.Services.Stamp.Facade
{
    using System.Threading.Tasks;
    using PosAgent.Models.Common;
    using PosAgent.Models.Stamp;

    /// <summary>
    /// 스탬프 Facade 인터페이스
    /// </summary>
    public interface IStampFacade
    {
        Task<ApiResponse<PostEarnStampResponse>> PostEarnStampAsync(PostEarnStampRequest request);
        Task<ApiResponse<PostCheckStampResponse>> PostCheckStampAsync(PostCheckStampRequest request);
        Task<ApiResponse<PostCancelStampResponse>> PostCancelStampAsync(PostCancelStampRequest request);
        /// <summary>
        /// Unlike IStampService, shopCode and userSearchNo are declared non-nullable here.
        /// </summary>
        Task<ApiResponse<GetStampHistoryResponse>> GetStampHistoryAsync(string shopCode, string userSearchNo, int page, int size);
    }
}
