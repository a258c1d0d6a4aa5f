/*
 * Reads the user permissions recorded for a device, looked up by device id.
 */
using Brimerel.ICSCommon.Model.Security;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public interface IInstSecurityAdaptRepository
    {
        InstSecurityAdaptSM GetInstUserPermissions(string deviceId);
    }
}
