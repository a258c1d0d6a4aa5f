/*
 * Request bodies and notification settings for administering users and instruments: unlinking a
 * user, registration, unregistering, role changes and notify e-mail lists. Each type holds
 * properties only. The notification settings give each user one NotifyScope per event kind, kept
 * per device.
 */
using System.Collections.Generic;

namespace Brimerel.ICSCommon.Model.Inst
{
    public class UnlinkUserRequestSM
    {
        public string Requester { get; set; }
        public string UserToDeactivate { get; set; }
        public string UserPrincipalIdToDeactivate { get; set; }
    }

    public class UserRegistrationRequestSM
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class UnregisterInstrumentRequestSM
    {
        /// <summary>
        /// These two names start lower-case, unlike the other requests, and a name-based serializer
        /// keeps that casing.
        /// </summary>
        public string deviceId { get; set; }
        public string instrumentToken { get; set; }
    }

    public class ModifyUserRoleSM
    {
        public string DeviceId { get; set; }
        public string UserPrincipalId { get; set; }
        public string NewRole { get; set; }
    }

    public class UpdateNotifyEmailsSM
    {
        public string DeviceId { get; set; }
        public IEnumerable<string> NotifyEmails { get; set; }
    }

    public enum NotifyScope
    {
        /// <summary>
        /// AllRecipients is 0, so any scope left unset in a UserNotificationSetting is
        /// AllRecipients.
        /// </summary>
        AllRecipients,
        SequenceOwner_Admin
    }

    public class UserNotificationSetting
    {
        public string Email { get; set; }
        public string PrincipalId { get; set; }
        public NotifyScope ErrorEvent { get; set; }
        public NotifyScope SequenceCompleteEvent { get; set; }
        public NotifyScope ServiceBundleCompleteEvent { get; set; }
        public NotifyScope ServiceBundleErrorEvent { get; set; }
    }

    /// <summary>
    /// Who is notified of a device's events, one document per device.
    /// </summary>
    public class InstrumentNotifySettings
    {
        public string DeviceId { get; set; }
        public List<UserNotificationSetting> Settings { get; set; }
    }
}
