/*
 * Models the commands an agent picks up. An InstCommand carries a per-device Id (DeviceId plus
 * MessageId), who requested it and when, a CommandType, and a CommandData payload with an
 * acquisition command, a service-bundle request or a user-access flag. Service-bundle progress
 * comes back from the agent as UpdateServiceBundleExecutionStatus. It shares its fields with
 * ServiceBundleExecutionStatus, which InstrumentInfoDal stores on the device's document, except
 * that it lacks LastUpdated and also names the bundle and who requested it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Brimerel.ICSCommon.Model.Inst
{
    public enum CommandType
    {
        SampleListAddOnly,
        ServiceBundle,
        TestCommand
    }

    public enum AcquisitionCommand
    {
        /// <summary>
        /// As the first member, None is the default value, so a CommandData whose
        /// AcquisitionCommand was never set reads None.
        /// </summary>
        None,
        Start,
        Stop
    }

    /// <summary>
    /// A command queued for the agent of a device; MessageId counts up per device.
    /// </summary>
    public class InstCommand
    {
        public InstCommandId Id { get; set; }
        public string RequestedBy { get; set; }
        public string RequestedByPrincipalId { get; set; }
        public long RequestedTime { get; set; }
        public CommandType Type { get; set; }
        public CommandData Data { get; set; }
    }

    public class InstCommandId
    {
        public string DeviceId { get; set; }
        /// <summary>
        /// Set by InstCommandDal.Insert as the device's last id plus 1, starting at 1; numbering is
        /// per DeviceId, so two devices can both have message 1.
        /// </summary>
        public long MessageId { get; set; }
    }

    public class CommandData
    {
        public AcquisitionCommand AcquisitionCommand { get; set; }
        public UploadServiceBundleRequest ServiceBundleRequest { get; set; }
        public bool UserAccessUpdate { get; set; }
    }

    public class AddInstrumentCommandSMv2
    {
        public AcquisitionCommand AcquisitionCommand { get; set; }
    }

    public class UploadServiceBundleRequest
    {
        /// <summary>
        /// Kept as a string and checked with ValidateStartDay.
        /// </summary>
        public string RequestTargetDay { get; set; }

        /// <summary>
        /// The target day is written YYYY-MM-DD.
        /// </summary>
        public static bool ValidateStartDay(string requestTargetDay)
        {
            DateTime day;
            // The match is exact and uses the invariant culture: single-digit months or days
            // without a leading zero fail, and so do a time part, surrounding spaces, a day
            // outside its month or a null string.
            return DateTime.TryParseExact(requestTargetDay, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day);
        }
    }

    public enum ServiceBundleState
    {
        /// <summary>
        /// As the first member, PendingTransfer is the default state of a new status.
        /// </summary>
        PendingTransfer,
        Completed
    }

    public enum ShareWithServiceType
    {
        BundleUploadOnly
    }

    public class ServiceBundleExecutionStatus
    {
        public ServiceBundleState State { get; set; }
        public string StepDetail { get; set; }
        /// <summary>
        /// Nullable, so a missing percentage can be told apart from 0.
        /// </summary>
        public int? UploadPercent { get; set; }
        public string Error { get; set; }
        public ShareWithServiceType ShareWithServiceType { get; set; }
        public long LastUpdated { get; set; }
        public List<string> Warnings { get; set; }
    }

    /// <summary>
    /// The service bundle status an agent reports.
    /// </summary>
    public class UpdateServiceBundleExecutionStatus
    {
        public ServiceBundleState State { get; set; }
        public string StepDetail { get; set; }
        public int? UploadPercent { get; set; }
        public string Error { get; set; }
        public ShareWithServiceType ShareWithServiceType { get; set; }
        public List<string> Warnings { get; set; }
        public string ServiceBundleName { get; set; }
        public string ServiceBundleRequestedByUserName { get; set; }
    }
}
