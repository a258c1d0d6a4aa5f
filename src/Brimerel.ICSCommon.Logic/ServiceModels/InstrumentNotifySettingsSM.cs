/*
 * Carries one instrument's notification settings: one UserNotificationSettingSM per email address,
 * plus the elapsed time of the request, an error text and the name of the requesting user.
 */
using System.Collections.Generic;

using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.Adapt.Logic.ServiceModels
{

    public class InstrumentNotifySettingsSM
    {
        public string DeviceId { get; set; }

        public List<UserNotificationSettingSM> Settings { get; set; }
        public long ElapsedMS { get; set; }

        public string Error { get; set; }
        /// <summary>
        /// Username making request
        /// </summary>
        public string LoggedInUser { get; set; }
    }

    public class UserNotificationSettingSM
    {
        public string Email { get; set; }
        public NotifyScope ErrorEvent { get; set; }
        public NotifyScope SequenceCompleteEvent { get; set; }
        public NotifyScope ServiceBundleCompleteEvent { get; set; }
        public NotifyStatus Status { get; set; }
        /// <summary>
        /// Nullable, so an unknown admin status stays distinct from false.
        /// </summary>
        public bool? IsAdmin { get; set; }
    }
}
