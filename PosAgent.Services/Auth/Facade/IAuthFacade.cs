using System.Threading.Tasks;
using PosAgent.Models.Auth;
using PosAgent.Models.Common;
using PosAgent.Models.Project;

namespace PosAgent.Services.Auth.Facade
{
    /// <summary>
    /// 認証Facadeのインターフェース
    /// </summary>
    public interface IAuthFacade
    {
        /// <summary>ログイン処理</summary>
        Task<ApiResponse<PostSignInResponse>> LoginAsync(string email, string password);

        /// <summary>プロジェクト情報取得</summary>
        Task<ApiResponse<ProjectData>> GetProjectInfoAsync(string token);
    }
}
