// Stands in for the data the DeviceConnect service keeps: the devices each user may see,
// held in memory for DeviceConnectClient. The host's example and the tests fill it.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.PlatformServicesSDK.Model.DeviceConnect;

namespace Brimerel.PlatformServicesSDK.DeviceConnectApi
{
    public static class DeviceDirectory
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, List<DcInstrumentInfo>> _devices = new Dictionary<string, List<DcInstrumentInfo>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gives the user (case-insensitive) a device, or renames a device the user already has.
        /// </summary>
        public static void AddDevice(string userName, string deviceId, string deviceName)
        {
            lock (_lock)
            {
                List<DcInstrumentInfo> devices;
                if (!_devices.TryGetValue(userName, out devices))
                {
                    devices = new List<DcInstrumentInfo>();
                    _devices[userName] = devices;
                }

                var device = devices.FirstOrDefault(m => m.deviceId == deviceId);
                if (device == null)
                {
                    devices.Add(new DcInstrumentInfo { deviceId = deviceId, deviceName = deviceName });
                }
                else
                {
                    device.deviceName = deviceName;
                }
            }
        }

        /// <summary>
        /// Copies of the user's devices in the order they were added; null for a user DeviceConnect doesn't know.
        /// </summary>
        internal static List<DcInstrumentInfo> GetDevices(string userName)
        {
            lock (_lock)
            {
                List<DcInstrumentInfo> devices;
                if (!_devices.TryGetValue(userName, out devices))
                {
                    return null;
                }

                return devices.Select(m => new DcInstrumentInfo { deviceId = m.deviceId, deviceName = m.deviceName }).ToList();
            }
        }
    }
}
