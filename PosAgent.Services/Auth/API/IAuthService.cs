using System.Net.Http;
using System.Threading.Tasks;
using PosAgent.Models.Auth;
using PosAgent.Models.Common;
using PosAgent.Models.Project;

namespace PosAgent.Services.Auth.API
{
    /// <summary>
    /// 認証サービスのインターフェース
    /// </summary>
    public interface IAuthService
    {
        /// <summary>
        /// サインイン
        /// </summary>
        Task<ApiResponse<PostSignInResponse>> PostSignInAsync(PostSignInRequest request);

        /// <summary>
        /// プロジェクト情報取得
        /// </summary>
        Task<ApiResponse<ProjectData>> GetProjectInfoAsync(string token);
    }
}
