// Stands in for the DeviceConnect model of Brimerel.PlatformServicesSDK (Brimerel.PlatformServicesSDK.Model.DeviceConnect):
// a device as DeviceConnect lists it for a user.
namespace Brimerel.PlatformServicesSDK.Model.DeviceConnect
{
    public class DcInstrumentInfo
    {
        public string deviceName { get; set; }

        public string deviceId { get; set; }
    }
}
