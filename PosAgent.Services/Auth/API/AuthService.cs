/*
 * Calls the backend's sign-in and project-info endpoints through ApiHelper. Each URL is built from
 * the configured base URL at the moment of the call. Sign-in sends the serialized request with
 * only a User-Agent header, while project info adds a bearer token supplied by the caller and
 * sends an empty body.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PosAgent.Core.App;
using PosAgent.Core.Utils;
using PosAgent.Models.Auth;
using PosAgent.Models.Common;
using PosAgent.Models.Project;

namespace PosAgent.Services.Auth.API
{
    /// <summary>
    /// 認証サービスの実装クラス
    /// </summary>
    public class AuthService : IAuthService
    {
        /// <summary>
        /// BaseUrl
        /// </summary>
        private string BaseUrl => AppConfig.BaseUrl;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AuthService()
        {
        }

        /// <summary>
        /// サインイン
        /// </summary>
        /// <param name="request">リクエスト</param>
        /// <returns>サインイン結果</returns>
        public async Task<ApiResponse<PostSignInResponse>> PostSignInAsync(PostSignInRequest request)
        {
            var url = $"{BaseUrl}/v0/auth/sign-in";
            var headers = new Dictionary<string, string>
            {
                { "User-Agent", "NorvovexPosAgent" }
            };

            // Sign-in carries no Authorization header; the whole request object is serialized to
            // JSON and posted as the body.
            var json = JsonConvert.SerializeObject(request);
            return await ApiHelper.RequestAsync<PostSignInResponse>(url, json, "POST", "json", headers, 10);
        }

        /// <summary>
        /// プロジェクト情報取得
        /// </summary>
        /// <param name="token">トークン</param>
        /// <returns>レスポンス</returns>
        public async Task<ApiResponse<ProjectData>> GetProjectInfoAsync(string token)
        {
            var url = $"{BaseUrl}/v0/project/info";
            // The token is inserted verbatim after "Bearer ", so a null or empty token yields a
            // header value of just "Bearer " with a trailing space.
            var headers = new Dictionary<string, string>
            {
                { "User-Agent", "NorvovexPosAgent" },
                { "Authorization", $"Bearer {token}" }
            };
            // This GET sends string.Empty as its body but still passes "json" as the format
            // argument, unlike the GET calls in the coupon and item services.
            return await ApiHelper.RequestAsync<ProjectData>(url, string.Empty, "GET", "json", headers, 10);
        }
    }
}
