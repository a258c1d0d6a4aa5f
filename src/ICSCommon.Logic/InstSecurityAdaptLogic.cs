/*
 * Serves an instrument's stored user-permission record: the device id is looked up through the
 * security DAL, and the stored document is converted to a service model by SecurityMapper.
 */
using Brimerel.ICSCommon.Dal.MongoDal;
using Brimerel.ICSCommon.Logic.Mapper;
using Brimerel.ICSCommon.Model.Security;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public class InstSecurityAdaptRepository : IInstSecurityAdaptRepository
    {
        private readonly IInstrumentInfoDal _instrumentInfoDal;
        private readonly ITFCSDKFactory _tfcSdkClient;
        private readonly IInstSecurityAdaptDal _instSecurityAdaptDal;

        public InstSecurityAdaptRepository(IInstrumentInfoDal instrumentInfoDal, ITFCSDKFactory tfcSdkClient, IInstSecurityAdaptDal instSecurityAdaptDal)
        {
            _instrumentInfoDal = instrumentInfoDal;
            _tfcSdkClient = tfcSdkClient;
            _instSecurityAdaptDal = instSecurityAdaptDal;
        }

        /// <summary>
        /// The DAL result goes to the mapper unchanged, so what an unknown device id yields is
        /// decided by SecurityMapper.
        /// </summary>
        public InstSecurityAdaptSM GetInstUserPermissions(string deviceId)
        {
            return SecurityMapper.ToInstSecurityAdaptSM(_instSecurityAdaptDal.GetByDeviceId(deviceId));
        }
    }
}
