/*
 * Builds notification setting service models in three ways. It creates per-user settings with a
 * subscription status and wraps an already-built list in a device-level model. It also flags, in
 * place, which recipients are device administrators.
 */
using System;
using System.Linq;
using Brimerel.Adapt.Logic.ServiceModels;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Model.Security;

namespace Brimerel.ICSCommon.Logic.Mapper
{
    public static class NotifySettingMapper
    {
        public static InstrumentNotifySettingsSM ToNotifySettingSM(this InstrumentNotifySettings addNotifySetting, System.Collections.Generic.List<UserNotificationSettingSM> userSetting)
        {
            return new InstrumentNotifySettingsSM
            {
                DeviceId = addNotifySetting.DeviceId,
                Settings = userSetting
            };
        }

        public static UserNotificationSettingSM ToUserNotificationSettingSM(this UserNotificationSetting addUserSetting, bool? notifyStatus)
        {
            // The email is stored lowercased using the current culture's rules.
            var userNotificationSetting = new UserNotificationSettingSM
            {
                Email = addUserSetting.Email.ToLower(),
                ErrorEvent = addUserSetting.ErrorEvent,
                SequenceCompleteEvent = addUserSetting.SequenceCompleteEvent,
                ServiceBundleCompleteEvent = addUserSetting.ServiceBundleCompleteEvent
            };

            // The flag is inverted: true means unsubscribed and false means subscribed, while null
            // gives Unknown.
            if (notifyStatus.HasValue)
            {
                if (notifyStatus.Value)
                {
                    userNotificationSetting.Status = NotifyStatus.Unsubscribed;
                }
                else
                {
                    userNotificationSetting.Status = NotifyStatus.Subscribed;
                }
            }
            else
                userNotificationSetting.Status = NotifyStatus.Unknown;

            return userNotificationSetting;
        }

        /// <summary>
        /// Sets IsAdmin on each setting in place and returns nothing. A null model or a null
        /// security record leaves every setting unchanged.
        /// </summary>
        public static void IsAdmin(InstrumentNotifySettingsSM sm, InstSecurityAdapt instSecurity)
        {
            if (instSecurity == null || sm == null)
            {
                return;
            }

            foreach (var setting in sm.Settings)
            {
                // Takes the first non-null user whose UserName matches the setting's email,
                // ignoring case. No match yields a null role, so IsAdmin becomes false, as it does
                // for any non-administrator role.
                setting.IsAdmin = instSecurity.Users.FirstOrDefault(m => m != null && String.Equals(setting.Email, m.UserName, StringComparison.OrdinalIgnoreCase))?.UserRole == InstIconUserRole.Administrator;
            }
        }
    }
}
