/*
 * Fetches a user profile: shopCode and userSearchNo are serialized to JSON and handed to ApiHelper
 * with GET for BaseUrl's profile path, along with bearer-token and project-ID headers taken from
 * the constructor.
 */
using Newtonsoft.Json;
using PosAgent.Core.Utils;
using PosAgent.Models.Common;
using PosAgent.Models.User;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace PosAgent.Services.User.API
{
        public class UserService : IUserService
        {
            private readonly string _projectId;
            private readonly string _accessToken;

            /// <summary>
            /// Read on each call, so a change to AppConfig.BaseUrl applies to the next request.
            /// </summary>
            private string BaseUrl => Core.App.AppConfig.BaseUrl;

            /// <summary>
            /// Token and project ID are fixed for the instance's life.
            /// </summary>
            public UserService(string projectId, string accessToken)
            {
                _projectId = projectId;
                _accessToken = accessToken;
            }

            /// <summary>
            /// 유저 프로필 조회
            /// </summary>
            /// <param name="userSearchNo">암호화된 유저 검색 번호</param>
            /// <returns></returns>
            public async Task<ApiResponse<GetProfileResponse>> GetProfileAsync(string shopCode, string userSearchNo)
            {
                var url = $"{BaseUrl}/v0/user/profile";

                // The same header pair the stamp service builds.
                var headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + _accessToken },
                { "Norvovex-Project-ID", _projectId }
            };

                // 쿼리 파라미터
                var query = new
                {
                    shopCode = shopCode,
                    userSearchNo = userSearchNo
                };

                // Sent with GET and an empty format argument, the same way as the stamp history
                // call.
                var json = JsonConvert.SerializeObject(
                    query
                );

                // 요청
                return await ApiHelper.RequestAsync<GetProfileResponse>(url, json, "GET", "", headers, 10);
            }
        }
}
