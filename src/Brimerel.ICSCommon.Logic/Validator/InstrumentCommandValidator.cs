/*
 * Validates instrument command requests and service bundle upload requests. Each method returns
 * the message of the first failing check, or null when all checks pass, and in both the request
 * body is checked before the device id.
 */
using Brimerel.ICSCommon.Model.Core;
using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.ICSCommon.Logic.Validator
{
    public class InstrumentCommandValidator
    {
        public static string ValidateInstrumentCommand(
            string deviceId,
            AddInstrumentCommandSMv2 data)
        {
            if (data == null)
            {
                return "command is required";
            }

            // A command left at None is rejected even when the device id is well formed.
            if (data.AcquisitionCommand == AcquisitionCommand.None)
            {
                return "AcquisitionCommand is None";
            }

            if (!DeviceIdFormat.IsCorrect(deviceId))
            {
                return "DeviceId is invalid";
            }

            return null;
        }

        public static string ValidateUploadServiceBundleRequest(
            string deviceId,
            UploadServiceBundleRequest data)
        {
            if (data == null)
            {
                return "command is required";
            }

            if (!UploadServiceBundleRequest.ValidateStartDay(data.RequestTargetDay))
            {
                return "RequestStartDay format should be YYYY-MM-DD";
            }

            if (!DeviceIdFormat.IsCorrect(deviceId))
            {
                // Returned for a malformed id as well as a missing one, since both fail
                // DeviceIdFormat.IsCorrect.
                return "DeviceId is required";
            }

            return null;
        }
    }
}
