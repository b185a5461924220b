/*
 * Stamp API contract in which earning, checking and cancelling stamps each pair a request type
 * with a matching response inside ApiResponse, plus a paged history lookup.
 */
namespace PosAgent.Services.Stamp.API
{
    using System.Threading.Tasks;
    using PosAgent.Models.Common;
    using PosAgent.Models.Stamp;

    public interface IStampService
    {
        Task<ApiResponse<PostEarnStampResponse>> PostEarnStampAsync(PostEarnStampRequest request);
        Task<ApiResponse<PostCheckStampResponse>> PostCheckStampAsync(PostCheckStampRequest request);
        Task<ApiResponse<PostCancelStampResponse>> PostCancelStampAsync(PostCancelStampRequest request);
        /// <summary>
        /// Both filters are nullable here, unlike IStampFacade; page and size choose the slice.
        /// </summary>
        Task<ApiResponse<GetStampHistoryResponse>> GetStampHistoryAsync(string? shopCode, string? userSearchNo, int page, int size);
    }
}
