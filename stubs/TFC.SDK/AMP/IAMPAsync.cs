// A stand-in for the TFC SDK's AMP (user directory) client interface, in-process, for this
// project's tests and example.

using System.Threading.Tasks;
using TFC.SDK.AMP.Model;

namespace TFC.SDK.AMP
{
    public interface IAMPAsync
    {
        Task<UserInfoResponse> GetUserDetailsV3SystemApiAsync(UserInfoRequest request);

        Task<UserDetailsResponse> GetUserDetailsByNameAsync(string userName);

        Task<UserInfoResponse> GetUserDetailsAsync(string principalId);
    }
}
