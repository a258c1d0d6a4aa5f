/*
 * Looks up a device's security record in instSecurity by DeviceId; it returns the first match, or
 * null when there is none.
 */
using Brimerel.ICSCommon.Model.Security;
using MongoDB.Driver;

namespace Brimerel.ICSCommon.Dal.MongoDal
{
    public interface IInstSecurityAdaptDal
    {
        InstSecurityAdapt GetByDeviceId(string deviceId);
    }

    public class InstSecurityAdaptDal : MongoDalBase<InstSecurityAdapt>, IInstSecurityAdaptDal
    {
        public InstSecurityAdaptDal() : base("instSecurity")
        {
        }

        public InstSecurityAdapt GetByDeviceId(string deviceId)
        {
            return Collection.Find(m => m.DeviceId == deviceId).FirstOrDefault();
        }
    }
}
