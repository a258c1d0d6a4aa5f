/*
 * Sends a custom remote action to a device on behalf of a user principal.
 */
using Brimerel.ICSCommon.Model.Gw;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public interface IRemoteCommandService
    {
        ICSCommandResponse PostCustomRemoteCommand(string deviceId, string userPrincipalId, ActionDetails actiondetails);
    }
}
