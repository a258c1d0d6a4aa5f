/*
 * Returns null for a well-formed device id, otherwise the text "deviceId is invalid".
 */
namespace Brimerel.ICSCommon.Logic.Repository {
    public static class DeviceIdValidator {
        public static string Validate(string deviceId) {
            return Model.Core.DeviceIdFormat.IsCorrect(deviceId) ? null : "deviceId is invalid";
        }
    }
}
