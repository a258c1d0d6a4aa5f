// A stand-in for the TFC SDK's AMP (user directory) client, in-process, for this project's
// tests and example. It answers from AmpDirectory; an unknown user gives a faulted task,
// as the real service's error would.

using System;
using System.Net.Http;
using System.Threading.Tasks;
using TFC.SDK.AMP.Model;
using TFC.SDK.Core.Auth.Interface;

namespace TFC.SDK.AMP
{
    public class AMPAsyncClient : IAMPAsync
    {
        // The base URI and the HTTP client are taken for the real client's signature only.
        public AMPAsyncClient(string baseUri, IMutableAuthKeyProvider authKeyProvider, HttpClient httpClient)
        {
        }

        public Task<UserInfoResponse> GetUserDetailsV3SystemApiAsync(UserInfoRequest request)
        {
            AmpUser user = AmpDirectory.FindByUsername(request.Username);
            if (user == null)
            {
                return Task.FromException<UserInfoResponse>(NotFound("user name", request.Username));
            }
            return Task.FromResult(ToUserInfo(user));
        }

        public Task<UserDetailsResponse> GetUserDetailsByNameAsync(string userName)
        {
            AmpUser user = AmpDirectory.FindByUsername(userName);
            if (user == null)
            {
                return Task.FromException<UserDetailsResponse>(NotFound("user name", userName));
            }
            UserDetailsResponse response = new UserDetailsResponse();
            response.PrincipalId = user.PrincipalId;
            return Task.FromResult(response);
        }

        public Task<UserInfoResponse> GetUserDetailsAsync(string principalId)
        {
            AmpUser user = AmpDirectory.FindByPrincipalId(principalId);
            if (user == null)
            {
                return Task.FromException<UserInfoResponse>(NotFound("principal id", principalId));
            }
            return Task.FromResult(ToUserInfo(user));
        }

        private static UserInfoResponse ToUserInfo(AmpUser user)
        {
            UserInfoResponse response = new UserInfoResponse();
            response.PrincipalId = user.PrincipalId;
            response.FullName = user.FullName;
            response.Active = user.Active;
            return response;
        }

        private static Exception NotFound(string what, string value)
        {
            return new InvalidOperationException("AMP user not found for " + what + " '" + value + "'");
        }
    }
}
