/*
 * User facade mirroring IUserService: one profile lookup by shop code and user search number,
 * returning the same ApiResponse type.
 */
namespace PosAgent.Services.User.Facade
{
    using System.Threading.Tasks;
    using PosAgent.Models.Common;
    using PosAgent.Models.User;

    /// <summary>
    /// 유저(사용자) Facade 인터페이스
    /// </summary>
    public interface IUserFacade
    {
        Task<ApiResponse<GetProfileResponse>> GetProfileAsync(string shopCode, string userSearchNo);
    }
}
