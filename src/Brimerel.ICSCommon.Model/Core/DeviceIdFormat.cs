using System.Globalization;

namespace Brimerel.ICSCommon.Model.Core
{
    public static class DeviceIdFormat
    {
        /// <summary>
        /// A device id is the instrument's registration number: a positive whole number.
        /// </summary>
        public static bool IsCorrect(string deviceId)
        {
            int id;
            return int.TryParse(deviceId, NumberStyles.None, CultureInfo.InvariantCulture, out id) && id > 0;
        }
    }
}
