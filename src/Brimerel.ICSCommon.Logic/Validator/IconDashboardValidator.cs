/*
 * Two static checks for dashboard requests, each returning an error message, or null when the
 * value is acceptable.
 */
namespace Brimerel.ICSCommon.Logic.Validator
{
    public class IconDashboardValidator
    {
        /// <summary>
        /// Only checks that realTimeLastRt is not negative
        /// </summary>
        public static string ValidateRequest(float realTimeLastRt)
        {
            // NaN is not less than zero, so a NaN value passes.
            if (realTimeLastRt < 0)
            {
                return "realTimeLastRt < 0";
            }

            return null;
        }

        public static string ValidateDeviceIdIsNotZero(int deviceId)
        {
            // Negative ids fail as well as zero, so only ids of 1 or more pass.
            if (deviceId <= 0)
            {
                //error
                return "deviceId <= 0";
            }

            return null;
        }
    }
}
