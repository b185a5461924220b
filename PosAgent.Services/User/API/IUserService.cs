/*
 * User API contract with a single profile lookup by shop code and user search number.
 */
namespace PosAgent.Services.User.API
{
    using System.Threading.Tasks;
    using PosAgent.Models.Common;
    using PosAgent.Models.User;

    public interface IUserService
    {
        Task<ApiResponse<GetProfileResponse>> GetProfileAsync(string shopCode, string userSearchNo);
    }
}
