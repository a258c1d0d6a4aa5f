/*
 * Converts between security service models and outgoing requests. One mapper builds an unlink-user
 * request, and the other exposes a security record's device id and users.
 */
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Model.Security;
using Brimerel.PlatformServicesSDK.Model.Icon;

namespace Brimerel.ICSCommon.Logic.Mapper
{
    public static class SecurityMapper
    {
        /// <summary>
        /// The supplied token is placed in instrumentToken, while the requester and the user to
        /// deactivate are passed through unchanged.
        /// </summary>
        public static UnlinkUserRequest ToIconUnlinkUserRequest(this UnlinkUserRequestSM data, string iconToken)
        {
            return new UnlinkUserRequest()
            {
                instrumentToken = iconToken,
                requester = data.Requester,
                userToDeactivate = data.UserToDeactivate
            };
        }

        public static InstSecurityAdaptSM ToInstSecurityAdaptSM(this InstSecurityAdapt data)
        {
            return new InstSecurityAdaptSM
            {
                DeviceId = data.DeviceId,
                Users = data.Users
            };
        }
    }
}
