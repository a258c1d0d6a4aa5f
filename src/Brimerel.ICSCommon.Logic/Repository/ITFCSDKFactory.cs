/*
 * Hands out notification manager, AMP and DeviceConnect clients. Each is either a per-user SSO
 * client keyed by principal id or a system client. It also looks up a user's full name or details
 * by user name.
 */
using TFC.SDK.AMP;
using TFC.SDK.AMP.Model;
using TFC.SDK.DeviceConnect;
using TFC.SDK.NM;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public interface ITFCSDKFactory
    {
        INotificationManagerAsync GetNMClientSSO(string principalId);
        INotificationManagerAsync GetNMClientSystem();
        IAMPAsync GetAMPClientSSO(string principalId);
        IAMPAsync GetAMPClientSystem();
        IDeviceConnect GetDeviceConnectClientSSO(string principalId);
        IDeviceConnect GetDeviceConnectClientSystem();
        string GetUserFullName(string username);
        UserInfoResponse GetUserDetails(string username);
    }
}
