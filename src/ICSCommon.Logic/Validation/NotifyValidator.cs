/*
 * Validates notify-email requests by writing any error into the passed BaseResultRoot and
 * returning a bool.
 */
using System.Text.RegularExpressions;
using Brimerel.Adapt.BaseModel;
using Brimerel.Adapt.Logic.ServiceModels;
using Brimerel.ICSCommon.Model.Basic;
using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.ICSCommon.Logic.Repository {
    public static class ValidatorForNotify {
        public const string EmailRegex = "\\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\\Z";
        /// <summary>
        /// A bad device id stops at once. Each invalid email appends "&lt;email&gt; is invalid" to
        /// Error with no separator, so starting from an empty Error, x and y give "x is invalidy is
        /// invalid"; the returned value is ret.IsSuccess, which this method does not set.
        /// </summary>
        public static bool ValidateUpdateNotifyEmail(UpdateNotifyEmailsSM infoRequest, BaseResultRoot ret) {
            if (!Model.Core.DeviceIdFormat.IsCorrect(infoRequest.DeviceId)) {
                ret.Error = "DeviceId is invalid";
                return false;
            }

            if (infoRequest.NotifyEmails != null) {
                foreach (var email in infoRequest.NotifyEmails) {
                    if (Regex.IsMatch(email, EmailRegex, RegexOptions.IgnoreCase) == false) { // false means there are no matches
                        ret.Error = ret.Error + email + " is invalid";
                    }
                }
            }

            return ret.IsSuccess;
        }

        public static bool ValidateSendTestEmail(SendTestEmailSM data, BaseResultRoot ret) {
            if (data == null) {
                ret.Error = "SendTestEmailSM is null";
                return false;
            }

            // Here DeviceId is numeric, so zero and negative values are refused.
            if (data.DeviceId <= 0) {
                ret.Error = "DeviceId is 0";
                return false;
            }

            return true;
        }

        public static bool ValidateSendTestEmailNew(SendTestEmailNewSM data, BaseResultRoot ret) {
            if (data == null) {
                ret.Error = "SendTestEmailSM is null";
                return false;
            }

            // SendTestEmailNewSM carries a string DeviceId, checked with DeviceIdFormat instead of
            // a range test.
            if (!Model.Core.DeviceIdFormat.IsCorrect(data.DeviceId))
            {
                ret.Error = "DeviceId is 0";
                return false;
            }

            return true;
        }
    }
}
