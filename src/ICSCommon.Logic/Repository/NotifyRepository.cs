/*
 * Manages a device's per-user email notification settings and decides who receives each
 * notification. Settings are read and written through INotifySettingsDal; user lookups go to the
 * AMP client and email-subscription status to the notification-manager client, both created by
 * ITFCSDKFactory; test emails go through IEmailHelper. Every asynchronous call here is waited on
 * with .Result, so each public method blocks until its remote calls finish.
 */
using System;
using System.Collections.Generic;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.Adapt.Logic.ServiceModels;
using Brimerel.ICSCommon.Logic.Mapper;
using Brimerel.Adapt.BaseModel;
using System.Threading.Tasks;
using Brimerel.ICSCommon.Model.Basic;
using Brimerel.ICSCommon.Model.Security;
using Brimerel.ICSCommon.Dal.MongoDal;
using Brimerel.ICSCommon.ApiClient;
using TFC.SDK.AMP.Model;
using Brimerel.ICSCommon.Model.Core;

namespace Brimerel.ICSCommon.Logic.Repository {
    [ExpectedCodeCoverage(CoverageLevel.None)]
    public class NotifyRepository : INotifyRepository {
        readonly IEmailHelper _emailHelper;
        readonly IInstrumentInfoDal _infoDal;
        readonly INotifySettingsDal _notifySettingsDal;
        readonly ITFCSDKFactory _tfcSdkClient;
        readonly IInstSecurityIconRepository _securityRepository;

        /// <summary>
        /// Stores the five collaborators as given; none is checked for null.
        /// </summary>
        public NotifyRepository(IEmailHelper emailHelper, IInstrumentInfoDal infoDal, INotifySettingsDal notifySettingsDal, ITFCSDKFactory tfcSdkClient, IInstSecurityIconRepository securityRepository) {
            _emailHelper = emailHelper;
            _infoDal = infoDal;
            _notifySettingsDal = notifySettingsDal;
            _tfcSdkClient = tfcSdkClient;
            _securityRepository = securityRepository;
        }

        /// <summary>
        /// Returns null when the device has no settings document. Otherwise, for each stored user,
        /// it looks up the user by email to get a principal id, opens a notification-manager client
        /// as that user and puts the email subscription status into the mapped entry. The device's
        /// security record is then loaded and passed with the result to
        /// NotifySettingMapper.IsAdmin.
        /// </summary>
        public InstrumentNotifySettingsSM GetNotifySettingDetail(string deviceId) {
            InstrumentNotifySettings notifySettingEntry = _notifySettingsDal.GetNotifySettingsByDeviceId(deviceId);

            if (notifySettingEntry == null) return null;

            var notifySettingsList = new List<UserNotificationSettingSM>();
                
            for (var i = 0; i < notifySettingEntry.Settings.Count; i++) {
                UserInfoRequest request = new UserInfoRequest {Username = notifySettingEntry.Settings[i].Email};
                // Any failure in the lookup chain, including an exception that .Result wraps in
                // AggregateException, still keeps the user in the list, with a null subscription
                // status.
                try {
                    Task<TFC.SDK.AMP.Model.UserInfoResponse> response = _tfcSdkClient.GetAMPClientSystem().GetUserDetailsV3SystemApiAsync(request);
                    TFC.SDK.NM.INotificationManagerAsync notificationManagerAsync = _tfcSdkClient.GetNMClientSSO(response.Result.PrincipalId);
                    Task<TFC.SDK.NM.Model.UserEmailSubscriptionResponse> emailSubscription = notificationManagerAsync.GetEmailSubscriptionAsync();
                    // When the client returns no task, the user is left out of the list entirely,
                    // unlike on the failure path.
                    if (emailSubscription != null) {
                        notifySettingsList.Add(NotifySettingMapper.ToUserNotificationSettingSM(notifySettingEntry.Settings[i], emailSubscription.Result.Status));
                    }
                } catch (Exception) {
                    notifySettingsList.Add(NotifySettingMapper.ToUserNotificationSettingSM(notifySettingEntry.Settings[i], null));
                }
            }

            InstrumentNotifySettingsSM notifySettings = NotifySettingMapper.ToNotifySettingSM(notifySettingEntry, notifySettingsList);
            var instSecurity = _securityRepository.GetInstSecurityFromMongoDbByDeviceId(deviceId);
            NotifySettingMapper.IsAdmin(notifySettings, instSecurity);
            return notifySettings;
        }

        /// <summary>
        /// userName is lowercased before the duplicate check and before storage, so a null userName
        /// throws here. A new entry subscribes the user to all four event kinds with AllRecipients
        /// scope. Returns false, changing nothing, when the user is already listed for the device.
        /// </summary>
        public bool AddNotifySettings(string deviceId, string userName, bool sendEmailStatus) {
            userName = userName.ToLower();
            if(!_notifySettingsDal.CheckUserEntryForDevice(deviceId, userName)) {
               _notifySettingsDal.AddNotifySettings(deviceId, new List<UserNotificationSetting> {
                 new UserNotificationSetting() {
                   Email = userName,
                   ErrorEvent = NotifyScope.AllRecipients,
                   SequenceCompleteEvent = NotifyScope.AllRecipients,
                   ServiceBundleCompleteEvent = NotifyScope.AllRecipients,
                   ServiceBundleErrorEvent = NotifyScope.AllRecipients
                }
             });
             // The test email's outcome goes into a local result that is then dropped, so a failed
             // send still returns true.
             if (sendEmailStatus) {
                 BaseResult sendEmailRet = new BaseResult();
                 SendTestEmailNewSM sendEmailInfoNew = new SendTestEmailNewSM();
                 sendEmailInfoNew.DeviceId = deviceId;
                 sendEmailInfoNew.UserId = userName;
                 SendTestEmail(sendEmailInfoNew, sendEmailRet);
             }
             return true;
          }
          return false;
       }

        /// <summary>
        /// A missing PrincipalId is resolved from the email through the AMP system client before
        /// saving; if the client or its response is null, the setting is stored without one.
        /// Returns true whenever the method completes; failures surface only as exceptions.
        /// </summary>
        public bool UpdateNotifySettings(string deviceId, UserNotificationSetting setting) {
            if(string.IsNullOrEmpty(setting.PrincipalId)) {
                var ampClient = _tfcSdkClient.GetAMPClientSystem();
                if(ampClient != null) {
                    Task<TFC.SDK.AMP.Model.UserDetailsResponse> response = ampClient.GetUserDetailsByNameAsync(setting.Email);
                    if(response.Result != null) {
                        setting.PrincipalId = response.Result.PrincipalId;
                    }
                }
            }
            _notifySettingsDal.UpdateUserNotifySetting(deviceId, setting);
            return true;
        }

        /// <summary>
        /// Returns true whenever the DAL call completes; whether a user was actually removed is not
        /// reported.
        /// </summary>
        public bool RemoveNotifiedEmail(string deviceId, string userId) {
            _notifySettingsDal.RemoveUserFromNotifySetting(deviceId, userId);
            return true;
        }

        /// <summary>
        /// Blocks on the email task and copies its success flag into retEmail; Error is set only on
        /// failure, so an Error already on retEmail survives a success.
        /// </summary>
        public void SendTestEmail(SendTestEmailNewSM sendTestEmailSm, BaseResultRoot retEmail) {
            Task<BaseResult<NullResult>> response = _emailHelper.SendTestEmail(sendTestEmailSm);
            retEmail.IsSuccess = response.Result.IsSuccess;
            if (!response.Result.IsSuccess) {
                retEmail.Error = response.Result.Error;
            }
        }

        /// <summary>
        /// Picks, for each user, the scope matching notificationType. AllRecipients adds the user,
        /// SequenceOwner_Admin adds the user only when the stored email equals SubmittedBy exactly
        /// (case included), and any other scope adds nobody. Example: A on AllRecipients, B on
        /// SequenceOwner_Admin as submitter, C on SequenceOwner_Admin not submitter; an error
        /// notification goes to A and B. No settings, no users or an unlisted type gives an empty
        /// list, and an email stored twice can appear twice.
        /// </summary>
        public List<string> GetEmailRecipientsForNotificationType(NotificationType notificationType, string SubmittedBy, string deviceId) {
            List<string> notifyList = new List<string>();
            InstrumentNotifySettings notifySettings = _notifySettingsDal.GetNotifySettingsByDeviceId(deviceId);
            if (notifySettings != null && notifySettings.Settings.Count > 0) {
                foreach (UserNotificationSetting notifySetting in notifySettings.Settings) {
                    if (notificationType == NotificationType.Error) {
                        if (notifySetting.ErrorEvent == NotifyScope.SequenceOwner_Admin && notifySetting.Email == SubmittedBy) {
                            notifyList.Add(notifySetting.Email);
                        }
                        else if (notifySetting.ErrorEvent == NotifyScope.AllRecipients) {
                            notifyList.Add(notifySetting.Email);
                        }
                    }
                    else if (notificationType == NotificationType.SequenceComplete) {
                        if (notifySetting.SequenceCompleteEvent == NotifyScope.SequenceOwner_Admin && notifySetting.Email == SubmittedBy) {
                            notifyList.Add(notifySetting.Email);
                        }
                        else if (notifySetting.SequenceCompleteEvent == NotifyScope.AllRecipients) {
                            notifyList.Add(notifySetting.Email);
                        }
                    }
                    else if (notificationType == NotificationType.ServiceBundleComplete) {
                        if (notifySetting.ServiceBundleCompleteEvent == NotifyScope.SequenceOwner_Admin && notifySetting.Email == SubmittedBy) {
                            notifyList.Add(notifySetting.Email);
                        }
                        else if (notifySetting.ServiceBundleCompleteEvent == NotifyScope.AllRecipients) {
                            notifyList.Add(notifySetting.Email);
                        }
                    }
                    else if (notificationType == NotificationType.ServiceBundleFailure) {
                        if (notifySetting.ServiceBundleErrorEvent == NotifyScope.SequenceOwner_Admin && notifySetting.Email == SubmittedBy) {
                            notifyList.Add(notifySetting.Email);
                        }
                        else if (notifySetting.ServiceBundleErrorEvent == NotifyScope.AllRecipients) {
                            notifyList.Add(notifySetting.Email);
                        }
                    }
                }
            }
            return notifyList;
        }
    }
}
