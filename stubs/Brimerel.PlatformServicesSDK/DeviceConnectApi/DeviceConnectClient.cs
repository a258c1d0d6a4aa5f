// Stands in for the DeviceConnect client of Brimerel.PlatformServicesSDK (Brimerel.PlatformServicesSDK.DeviceConnectApi).
// Instead of calling the DeviceConnect service it answers from DeviceDirectory.
using System.Collections.Generic;
using Brimerel.Adapt.BaseModel;
using Brimerel.PlatformServicesSDK.Model.DeviceConnect;

namespace Brimerel.PlatformServicesSDK.DeviceConnectApi
{
    public interface IDeviceConnectClient
    {
        BaseResult<List<DcInstrumentInfo>> GetDeviceList(string userName, string principalId);
    }

    public class DeviceConnectClient : IDeviceConnectClient
    {
        public DeviceConnectClient(string baseUri, string serviceId)
        {
        }

        public BaseResult<List<DcInstrumentInfo>> GetDeviceList(string userName, string principalId)
        {
            var ret = new BaseResult<List<DcInstrumentInfo>>();
            ret.Result = DeviceDirectory.GetDevices(userName);
            if (ret.Result == null)
            {
                ret.Error = $"user {userName} not found in DeviceConnect";
            }

            return ret;
        }
    }
}
