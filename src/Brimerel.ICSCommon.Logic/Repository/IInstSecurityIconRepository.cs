/*
 * Looks up a device's security data from two separate sources, returning a different model from
 * each.
 */
using Brimerel.ICSCommon.Model.Security;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public interface IInstSecurityIconRepository
    {
        InstSecurityIconSM GetInstSecurityFromIconByDeviceId(string deviceId);
        InstSecurityAdapt GetInstSecurityFromMongoDbByDeviceId(string deviceId);
    }
}
