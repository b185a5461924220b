/*
 * Turns login credentials into a sign-in request and forwards both calls to the injected
 * IAuthService, returning its ApiResponse unchanged.
 */
using System.Threading.Tasks;
using PosAgent.Models.Auth;
using PosAgent.Models.Common;
using PosAgent.Models.Project;
using PosAgent.Services.Auth.API;

namespace PosAgent.Services.Auth.Facade
{
    /// <summary>
    /// 認証Facade実装
    /// </summary>
    public class AuthFacade : IAuthFacade
    {
        private readonly IAuthService _authService;

        public AuthFacade(IAuthService authService)
        {
            _authService = authService;
        }

        /// <summary>
        /// ログイン処理
        /// </summary>
        public async Task<ApiResponse<PostSignInResponse>> LoginAsync(string email, string password)
        {
            // The email goes into the request's Id field; nothing is validated or trimmed here, so
            // empty or null values reach the server as given.
            var request = new PostSignInRequest
            {
                Id = email,
                Password = password
            };
            return await _authService.PostSignInAsync(request);
        }

        /// <summary>
        /// プロジェクト情報取得
        /// </summary>
        public async Task<ApiResponse<ProjectData>> GetProjectInfoAsync(string token)
        {
            return await _authService.GetProjectInfoAsync(token);
        }
    }
}
