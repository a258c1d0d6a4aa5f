/*
 * Manages a device's notification recipients. It reads the settings and adds, updates or removes a
 * user. It also sends a test email into a supplied result object and lists the addresses to notify
 * for a given NotificationType and submitting user.
 */
using System.Collections.Generic;
using Brimerel.Adapt.BaseModel;
using Brimerel.Adapt.Logic.ServiceModels;
using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public interface INotifyRepository
    {
        InstrumentNotifySettingsSM GetNotifySettingDetail(string deviceId);
        bool AddNotifySettings(string deviceId, string userid, bool sendEmailStatus);
        bool UpdateNotifySettings(string deviceId, UserNotificationSetting setting);
        bool RemoveNotifiedEmail(string deviceId, string userId);
        void SendTestEmail(SendTestEmailNewSM sendTestEmailSm, BaseResultRoot retEmail);
        List<string> GetEmailRecipientsForNotificationType(NotificationType notificationType, string sequenceSubmittedBy, string deviceId);
    }
}
