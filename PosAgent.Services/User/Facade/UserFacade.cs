/*
 * UserResult<T> pairs a success flag and a message with optional data. UserFacade forwards profile
 * lookups to the user service, passing the shop code unchanged and the search number only after
 * NorvovexUtil.Encrypt.
 */
using PosAgent.Models.Common;
using PosAgent.Models.User;
using System.Threading.Tasks;


namespace PosAgent.Services.User.Facade
{


        public class UserResult<T>
        {	
            public bool Success { get; set; }

            public string Message { get; set; } = string.Empty;

            public T? Data { get; set; }
        }

        public class UserFacade : IUserFacade
        {
            private readonly API.IUserService _userService;

            public UserFacade(API.IUserService userService)
            {
                _userService = userService;
            }

            /// <summary>
            /// 유저 프로필을 조회하는 메서드입니다.
            /// </summary>
            /// <param name="userSearchNo">유저 검색 번호</param>
            /// <returns>유저 프로필 조회 결과</returns>
            public async Task<ApiResponse<GetProfileResponse>> GetProfileAsync(string shopCode, string userSearchNo)
            {
                // The plain search number is never handed to the service; the service's response
                // comes back unchanged.
                return await _userService.GetProfileAsync(
                            shopCode, Core.Utils.NorvovexUtil.Encrypt(userSearchNo));
            }
        }
    }
