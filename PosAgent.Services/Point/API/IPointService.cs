using System.Threading.Tasks;
using PosAgent.Models.Common;
using PosAgent.Models.Point;

namespace PosAgent.Services.Point.API
{
    /// <summary>
    /// ポイントAPI サービスインターフェース
    /// </summary>
    public interface IPointService
    {
        /// <summary>ポイント使用</summary>
        Task<ApiResponse<object>> PostUsePointAsync(PostUsePointRequest request);

        /// <summary>ポイント付与</summary>
        Task<ApiResponse<object>> PostEarnPointAsync(PostEarnPointRequest request);

        /// <summary>ポイント使用取消</summary>
        Task<ApiResponse<object>> PostCancelUsePointAsync(PostCancelPointRequest request);

        /// <summary>ポイント付与キャンセル</summary>
        Task<ApiResponse<object>> PostCancelEarnPointAsync(PostCancelPointRequest request);

        /// <summary>ポイント使用履歴</summary>
        Task<ApiResponse<GetPointHistoryResponse>> GetPointHistoryAsync(string shopCode, string userSearchNo, int page, int size);

        /// <summary>ポイント残高取得</summary>
        Task<ApiResponse<GetPointBalanceResponse>> GetPointBalanceAsync(string shopCode, string userSearchNo);
    }
}
