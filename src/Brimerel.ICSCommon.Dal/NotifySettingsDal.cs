/*
 * Keeps one notifySettings document per device, holding a list of per-user settings matched by
 * Email. Adding appends to the list through an upsert. Updating and removing read the list, change
 * it in memory and write the whole list back, and they do nothing when the device has no document.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.ICSCommon.Model.Inst;
using MongoDB.Driver;

namespace Brimerel.ICSCommon.Dal.MongoDal
{
    public interface INotifySettingsDal
    {
        InstrumentNotifySettings GetNotifySettingsByDeviceId(string deviceId);
        bool CheckUserEntryForDevice(string deviceId, string userName);
        void AddNotifySettings(string deviceId, List<UserNotificationSetting> settings);
        void UpdateUserNotifySetting(string deviceId, UserNotificationSetting setting);
        void RemoveUserFromNotifySetting(string deviceId, string userName);
    }

    public class NotifySettingsDal : MongoDalBase<InstrumentNotifySettings>, INotifySettingsDal
    {
        public NotifySettingsDal() : base("notifySettings")
        {
        }

        public InstrumentNotifySettings GetNotifySettingsByDeviceId(string deviceId)
        {
            return Collection.Find(m => m.DeviceId == deviceId).FirstOrDefault();
        }

        public bool CheckUserEntryForDevice(string deviceId, string userName)
        {
            // The userName argument is compared with each entry's Email; the result is true when
            // any entry matches exactly.
            return Collection.CountDocuments(m => m.DeviceId == deviceId && m.Settings.Any(s => s.Email == userName)) > 0;
        }

        public void AddNotifySettings(string deviceId, List<UserNotificationSetting> settings)
        {
            // PushEach appends without checking for existing entries, so adding the same e-mail
            // twice leaves two entries; the first call for a device creates its document.
            Collection.UpdateOne(m => m.DeviceId == deviceId, Builders<InstrumentNotifySettings>.Update.PushEach(m => m.Settings, settings), Upsert);
        }

        public void UpdateUserNotifySetting(string deviceId, UserNotificationSetting setting)
        {
            // Each entry with the same Email is swapped for the new setting; when none matches,
            // the list is written back unchanged, with nothing appended.
            ReplaceSettings(deviceId, settings => settings.Select(m => m.Email == setting.Email ? setting : m).ToList());
        }

        public void RemoveUserFromNotifySetting(string deviceId, string userName)
        {
            // Drops every entry with that e-mail; for example, two duplicate entries are both
            // removed.
            ReplaceSettings(deviceId, settings => settings.Where(m => m.Email != userName).ToList());
        }

        private void ReplaceSettings(string deviceId, System.Func<List<UserNotificationSetting>, List<UserNotificationSetting>> change)
        {
            var entry = GetNotifySettingsByDeviceId(deviceId);
            // Unlike AddNotifySettings, this does not create a document for an unknown device.
            if (entry == null)
            {
                return;
            }

            // A stored null list is treated as empty, so the write then stores an empty or changed
            // list.
            Collection.UpdateOne(m => m.DeviceId == deviceId, Builders<InstrumentNotifySettings>.Update.Set(m => m.Settings, change(entry.Settings ?? new List<UserNotificationSetting>())));
        }
    }
}
