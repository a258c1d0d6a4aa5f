/*
 * Sends notifications through the TFC SDK notification manager, with ALMANAC as the sender. Each
 * method first turns user names into principal ids, through AMP user-detail lookups or the
 * factory's GetUserDetails. It then picks a template id constant according to the notification
 * type, fills a parameter dictionary for that template, and submits a single-recipient,
 * multi-recipient or mobile push request. The test, event and service-bundle methods first ask the
 * instrument repository whether ALMANAC is enabled for the device, and return without sending when
 * it is not. Only those three methods catch exceptions and log them through AppLogger.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using NodaTime;
using TFC.SDK.Core;
using TFC.SDK.AMP;
using TFC.SDK.AMP.Model;
using TFC.SDK.NM;
using TFC.SDK.NM.Model;
using Brimerel.ICSCommon.Model.Signatures;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.Adapt.BaseModel;
using Brimerel.Adapt.Logic.ServiceModels;
using Brimerel.ICSCommon.ApiClient;
using Brimerel.ICSCommon.Util.Logging;
using System.Linq.Expressions;
using Brimerel.ICSCommon.Model.Basic;

namespace Brimerel.ICSCommon.Logic.Repository
{
    /// <summary>
    /// Stateless apart from the two injected dependencies, so one instance can serve calls for any
    /// device or user.
    /// </summary>
    public class EmailHelper : IEmailHelper
    {
        /// <summary>
        /// Supplies the system-level AMP and NM clients and a synchronous user lookup; each method
        /// asks it for fresh clients on every call.
        /// </summary>
        private readonly ITFCSDKFactory _tfcSdkClient;
        /// <summary>
        /// Used only for the GetAlmanacState check that decides whether device-scoped notifications
        /// are sent at all.
        /// </summary>
        private readonly IInstrumentRepository _instrumentRepository;

        /// <summary>
        /// Sender value on every message request built here; the mobile push request has no sender
        /// field.
        /// </summary>
        private const string TfcAppName_ALMANAC = "ALMANAC";
        /// <summary>
        /// Notification-manager template ids, each chosen by one method or notification type below;
        /// the dictionaries built in those methods supply that template's parameters.
        /// </summary>
        private const string Test_Email_TemplateId = "11f4996b-8560-4ac7-9b54-82db3844f3d5";
        private const string Seq_Email_TemplateId = "525cb14a-966f-4760-8909-1a0fa7b39714";
        private const string Error_Email_TemplateId = "e3e02368-fe36-49e1-8086-65bd78b41b38";
        private const string ServiceBundle_Email_TemplateId = "d6f22674-d770-11e8-9f8b-f2801f1b9fd1";
        private const string Error_ServiceBundle_Email_TemplateId = "f0cbff76-d76f-11e8-9f8b-f2801f1b9fd1";
        private const string Signature_1S_Email_TemplateId = "3bf99634-de39-4aad-b9e7-2e7d567769d0";
        private const string Manifest_Error_Email_TemplateId = "ffe621df-c59c-4560-b5e1-be7517e6695b";
        private const string Manifest_1CEvents_Email_TemplateId = "1da66b9d-108d-4939-b735-b43efaaeccc6";
        /// <summary>
        /// Selected by SendManifestErrorNotificationAsync for NotificationType.PushNotification,
        /// not by SendManifest1CEventsPushNotification, which sends a push request without a
        /// template.
        /// </summary>
        private const string Manifest_1CEvents_PushNotification_TemplateId = "6745d2ef-a625-47e2-945b-55381fb2e512";
        private const string Signature_1S_Error_TemplateId = "88430e07-d028-45f3-a8e2-d788a7c1ac51";

        public EmailHelper(ITFCSDKFactory tfcSdkClient, IInstrumentRepository instrumentRepository)
        {
            _tfcSdkClient = tfcSdkClient;
            _instrumentRepository = instrumentRepository;
        }

        /// <summary>
        /// send test email
        /// </summary>
        public async Task<BaseResult<NullResult>> SendTestEmail(SendTestEmailNewSM info)
        {
            // IsSuccess is set only when the notification manager returns a notification id, so an
            // early return when ALMANAC is disabled leaves it as constructed, with no Error
            // either.
            BaseResult<NullResult> ret = new BaseResult<NullResult>();

            try
            {
                // Checked before any remote call, so a disabled device costs no AMP or NM traffic.
                var isAlmanacEnabled = _instrumentRepository.GetAlmanacState(info.DeviceId);
                if (!isAlmanacEnabled)
                {
                    return ret;
                }

                //get user detail
                UserInfoRequest request = new UserInfoRequest()
                {
                    Username = info.UserId
                };
                IAMPAsync ampAsyncClient = _tfcSdkClient.GetAMPClientSystem();
                // The lambda returns a Task<UserInfoResponse>, so Task.Run unwraps it and the
                // await yields the response itself; the user lookup runs on the thread pool.
                var userDetail = await Task.Run<UserInfoResponse>(() =>
                {
                    return ampAsyncClient.GetUserDetailsV3SystemApiAsync(request);
                });

                INotificationManagerAsync nmAsyncClient = _tfcSdkClient.GetNMClientSystem();
                // A single recipient, the requesting user; the template receives the cloud root
                // URL and the device id.
                SingleRecipientMessageRequestV2 smr = new SingleRecipientMessageRequestV2()
                {
                    Sender = TfcAppName_ALMANAC,
                    PrincipalId = userDetail.PrincipalId,
                    TemplateId = Test_Email_TemplateId,
                    MessageParameters = new Dictionary<string, object>()
                {
                    {"ICAppRootUrl", AdaptLinkHelper.Instance.BrimerelCloudRootUrl()},
                    {"DeviceId", info.DeviceId}
                }
                };

                // Blocks on .Result until the send completes; a failure arrives wrapped in an
                // AggregateException, so the logged e.Message is the aggregate's message.
                NmResponseV2 response = nmAsyncClient.SendMessageAsync(smr).Result;
                // Success is judged only by whether the notification manager assigned a
                // notification id; a response without one leaves IsSuccess unset.
                if (response.NotificationId.HasValue)
                {
                    ret.IsSuccess = true;
                }
                return ret;
            }
            catch (Exception e)
            {
                // The logger's return value becomes the result's Error, so the caller gets the
                // failure back instead of an exception; the user id is passed as the log context.
                ret.Error = new AppLogger().Error(info.UserId, $"Unhandled error while sending email: {e.Message}", e);
                return ret;
            }
        }

        /// <summary>
        /// Sends a signature broadcast to a fixed list of user names read from a JSON file, with no
        /// ALMANAC check and no catch, so file, parse, lookup and send errors all reach the caller.
        /// </summary>
        public void Send1SSignatureItemNotification(SignatureBroadcast sigBroadcast, string emailConfig)
        {
            // Keys are passed to the template exactly as written, including their casing; a
            // renamed key would no longer match the template's parameter.
            var messageParameters = new Dictionary<string, object>();
            messageParameters.Add("instrumentSerialNumber", sigBroadcast.InstrumentSerialNumber);
            messageParameters.Add("customerName", sigBroadcast.CustomerName);
            messageParameters.Add("customercompanyName", sigBroadcast.CustomerCompanyName);
            messageParameters.Add("customerLocation", sigBroadcast.CustomerLocation);
            messageParameters.Add("customerEmail", sigBroadcast.CustomerEmail);
            messageParameters.Add("customerPhone", sigBroadcast.CustomerPhone);
            messageParameters.Add("instrumentModel", sigBroadcast.InstrumentModel);
            messageParameters.Add("errorCondition", sigBroadcast.ErrorCondition);
            messageParameters.Add("errorDetail", sigBroadcast.ErrorDetail);

            List<string> principalIdList = new List<string>();
            // Here emailConfig is a file path. The file must hold a JSON array of strings, such as
            // ["userA","userB"]; JArray.Parse throws on any other top-level JSON.
            var jsonString = File.ReadAllText(emailConfig);
            JArray array = JArray.Parse(jsonString);
            List<string> userInfoList = array.ToObject<List<string>>();

            foreach (var userName in userInfoList)
            {
                // One synchronous lookup per name, in file order, so principalIdList lines up
                // index for index with userInfoList.
                UserInfoResponse userInfo = _tfcSdkClient.GetUserDetails(userName);
                principalIdList.Add(userInfo.PrincipalId);
            }

            MultiRecipientMessageRequestV2 mr = new MultiRecipientMessageRequestV2()
            {
                Sender = TfcAppName_ALMANAC,
                PrincipalIds = principalIdList,
                TemplateId = Signature_1S_Email_TemplateId,
                MessageParameters = messageParameters
            };
            INotificationManagerAsync nmAsyncClient = _tfcSdkClient.GetNMClientSystem();
            // Wait blocks until the multi-recipient send finishes, so the method returns only
            // after the request completes or throws.
            nmAsyncClient.SendMessagesAsync(mr).Wait();
        }

        /// <summary>
        /// As an async void method it returns to its caller at the first await; completion and
        /// failures show only in the log written by the catch below.
        /// </summary>
        public async void SendEventsNotification(InstrumentInfo info, NotificationType notificationType, InstrumentEvent instEvent, List<String> emailList, DetailErrorEvent detailErrorEvent = null)
        {
            try
            {
                var isAlmanacEnabled = _instrumentRepository.GetAlmanacState(info.DeviceId);
                if (!isAlmanacEnabled)
                {
                    return;
                }

                //1 get principle id
                List<string> principalIdList = new List<string>();
                string templateId = string.Empty;
                Dictionary<string, object> messageParameters = new Dictionary<string, object>();

                IAMPAsync ampAsyncClient = _tfcSdkClient.GetAMPClientSystem();
                // Lookups run one at a time, one await per address, so the total time grows with
                // the length of emailList.
                foreach (var email in emailList)
                {
                    UserInfoRequest request = new UserInfoRequest()
                    {
                        Username = email
                    };
                    var userDetail = await Task.Run<UserInfoResponse>(() =>
                    {
                        return ampAsyncClient.GetUserDetailsV3SystemApiAsync(request);
                    });
                    principalIdList.Add(userDetail.PrincipalId);
                }

                //2 get template id and prepare template paramter

                //2.1 get timestamp
                long t = notificationType == NotificationType.SequenceComplete ? instEvent.EventTimestamp : detailErrorEvent?.ErrorTimestamp ?? 0;
                // SequenceComplete takes its time from the instrument event; every other type
                // takes it from detailErrorEvent, or 0 when that is null.
                DateTime eventDateTime = UnixTimeUtil.UnixTimeStampToDateTime(t);
                // Without a time zone the converted timestamp is used unchanged; with one,
                // FindSystemTimeZoneById throws for an id the host doesn't know, and the catch
                // below then logs the error and no message is sent.
                if (info.InstTimeZoneInfo != null)
                {
                    var tz = TimeZoneInfo.FindSystemTimeZoneById(info.InstTimeZoneInfo.Id);

                    eventDateTime = TimeZoneInfo.ConvertTimeFromUtc(eventDateTime, tz);
                }

                string timeZoneString = null;
                // A suffix such as " (EST)" when an abbreviation exists; String.Concat treats a
                // null suffix as empty, so EventTime is then the bare date string.
                if (info?.InstTimeZoneInfo?.StandardAbbreviation != null)
                {
                    timeZoneString = $" ({info.InstTimeZoneInfo.StandardAbbreviation})";
                }

                //2.2 get messageParameters
                messageParameters.Add("DeviceName", info.AcquisitionStationName ?? info.DeviceId.ToString());
                // DateTime.ToString() uses the current culture's format, so the text shown in the
                // message depends on the host's culture settings.
                messageParameters.Add("EventTime", String.Concat(eventDateTime.ToString(), timeZoneString));

                // Types other than SequenceComplete and Error leave templateId empty and send only
                // DeviceName and EventTime.
                if (notificationType == NotificationType.SequenceComplete)
                {
                    templateId = Seq_Email_TemplateId;
                    // The null-conditional operators send null values for name, status and count
                    // when the event has no sequence activity.
                    messageParameters.Add("SequenceName", instEvent.DetailSequenceActivity?.SequenceName);
                    messageParameters.Add("Status", instEvent.DetailSequenceActivity?.Status.ToString());
                    messageParameters.Add("SampleCount", instEvent.DetailSequenceActivity?.SampleCountTotal);
                }
                else if (notificationType == NotificationType.Error)
                {
                    templateId = Error_Email_TemplateId;
                    messageParameters.Add("SequenceName", detailErrorEvent.SequenceName);
                    // Unlike the sequence branch, a missing activity here yields the fixed
                    // fallback text instead of null.
                    messageParameters.Add("Status", instEvent.DetailSequenceActivity?.Status.ToString() ?? "Sequence Status Unkown");
                    messageParameters.Add("ErrorSummary", detailErrorEvent.ErrorSummary);
                    messageParameters.Add("ICAppRootUrl", AdaptLinkHelper.Instance.BrimerelCloudRootUrl());
                    messageParameters.Add("DeviceId", info.DeviceId);
                }

                //3 build request and send request asynchronically
                MultiRecipientMessageRequestV2 mr = new MultiRecipientMessageRequestV2()
                {
                    Sender = TfcAppName_ALMANAC,
                    PrincipalIds = principalIdList,
                    TemplateId = templateId,
                    MessageParameters = messageParameters
                };
                INotificationManagerAsync nmAsyncClient = _tfcSdkClient.GetNMClientSystem();
                // Recipients, template and parameters all travel in one request, so every resolved
                // principal gets the same message.
                await nmAsyncClient.SendMessagesAsync(mr);
            }
            catch (Exception e)
            {
                // Logged under the instrument's user id; nothing is returned, so callers cannot
                // see the failure.
                new AppLogger().Error(info.UserId, $"Unhandled error while sending multiple recipient email: {e.Message}", e);
            }
        }

        /// <summary>
        /// Follows the same gate, lookup and send pattern as SendEventsNotification, but is keyed
        /// by a device id string and carries only the bundle name as a parameter.
        /// </summary>
        public async void SendServiceBundleNotification(NotificationType notificationType, List<string> emailList, string serviceBundleName, string ServiceBundleRequestedByUserName, string deviceId)
        {
            try
            {
                var isAlmanacEnabled = _instrumentRepository.GetAlmanacState(deviceId);
                if (!isAlmanacEnabled)
                {
                    return;
                }

                //1 get principle id
                List<string> principalIdList = new List<string>();
                string templateId = string.Empty;
                Dictionary<string, object> messageParameters = new Dictionary<string, object>();

                IAMPAsync ampAsyncClient = _tfcSdkClient.GetAMPClientSystem();

                foreach (var email in emailList)
                {
                    UserInfoRequest request = new UserInfoRequest()
                    {
                        Username = email
                    };
                    var userDetail = await Task.Run<UserInfoResponse>(() =>
                    {
                        return ampAsyncClient.GetUserDetailsV3SystemApiAsync(request);
                    });

                    principalIdList.Add(userDetail.PrincipalId);
                }

                //2 get template id and prepare template paramter
                if (notificationType == NotificationType.ServiceBundleComplete)
                {
                    // The two checks are independent ifs; since the two values differ, at most one
                    // of them matches, and any other type leaves templateId empty.
                    templateId = ServiceBundle_Email_TemplateId;
                }
                if (notificationType == NotificationType.ServiceBundleFailure)
                {
                    templateId = Error_ServiceBundle_Email_TemplateId;
                }

                // A null bundle name is sent as an empty string, so the parameter is always
                // present.
                messageParameters.Add("ServiceBundleName", serviceBundleName ?? string.Empty);

                //3 build request and send request asynchronically
                MultiRecipientMessageRequestV2 mr = new MultiRecipientMessageRequestV2()
                {
                    Sender = TfcAppName_ALMANAC,
                    PrincipalIds = principalIdList,
                    TemplateId = templateId,
                    MessageParameters = messageParameters
                };
                INotificationManagerAsync nmAsyncClient = _tfcSdkClient.GetNMClientSystem();
                await nmAsyncClient.SendMessagesAsync(mr);
            }
            catch (Exception e)
            {
                // The requester name serves only as the log context and is not otherwise used by
                // this method.
                new AppLogger().Error(ServiceBundleRequestedByUserName, $"Unhandled error while sending multiple recipient email: {e.Message}", e);
            }
        }

        /// <summary>
        /// Here emailConfig is a single user name, not a file path as in
        /// Send1SSignatureItemNotification; the caller supplies the parameters, and there is no
        /// ALMANAC check and no catch.
        /// </summary>
        public async void SendManifestErrorNotificationAsync(NotificationType notificationType, string emailConfig, Dictionary<string, object> messageParameters)
        {
            IAMPAsync ampAsyncClient = _tfcSdkClient.GetAMPClientSystem();

            //1 get principle id
            List<string> principalIdList = new List<string>();
            UserInfoRequest request = new UserInfoRequest()
            {
                Username = emailConfig
            };
            var user = await Task.Run<UserInfoResponse>(() =>
            {
                return ampAsyncClient.GetUserDetailsV3SystemApiAsync(request);
            });

            // A null lookup result adds a null principal id to the list instead of stopping the
            // send.
            principalIdList.Add(user?.PrincipalId);

            //2 build request and send request asynchronically
            MultiRecipientMessageRequestV2 mr = null;
            // Four notification types map to four templates; sender, recipient list and
            // caller-supplied parameters are identical in every branch, and only TemplateId
            // differs.
            if (notificationType == NotificationType.ManifestErrorNotification)
            {
                mr = new MultiRecipientMessageRequestV2()
                {
                    Sender = TfcAppName_ALMANAC,
                    PrincipalIds = principalIdList,
                    TemplateId = Manifest_Error_Email_TemplateId,
                    MessageParameters = messageParameters
                };
            }
            if (notificationType == NotificationType.Manifest1CEventNotification)
            {
                mr = new MultiRecipientMessageRequestV2()
                {
                    Sender = TfcAppName_ALMANAC,
                    PrincipalIds = principalIdList,
                    TemplateId = Manifest_1CEvents_Email_TemplateId,
                    MessageParameters = messageParameters
                };
            }
            if (notificationType == NotificationType.Signature1SErrorNotification)
            {
                mr = new MultiRecipientMessageRequestV2()
                {
                    Sender = TfcAppName_ALMANAC,
                    PrincipalIds = principalIdList,
                    TemplateId = Signature_1S_Error_TemplateId,
                    MessageParameters = messageParameters
                };
            }
            if (notificationType == NotificationType.PushNotification)
            {
                mr = new MultiRecipientMessageRequestV2()
                {
                    Sender = TfcAppName_ALMANAC,
                    PrincipalIds = principalIdList,
                    TemplateId = Manifest_1CEvents_PushNotification_TemplateId,
                    MessageParameters = messageParameters
                };
            }
            INotificationManagerAsync nmAsyncClient = _tfcSdkClient.GetNMClientSystem();
            await nmAsyncClient.SendMessagesAsync(mr);
        }

        /// <summary>
        /// Sends a mobile push, not a templated message, to the one user named by emailConfig,
        /// carrying the caller's metadata and message text.
        /// </summary>
        public async void SendManifest1CEventsPushNotification(NotificationType notificationType, string emailConfig, Metadata metadata, string message)
        {
            IAMPAsync ampAsyncClient = _tfcSdkClient.GetAMPClientSystem();

            //1 get principle id
            SendPushNotificationToMobileRequest messageRequest = null;
            UserInfoRequest request = new UserInfoRequest()
            {
                Username = emailConfig
            };
            List<string> principalIdList = new List<string>();
            var user = await Task.Run<UserInfoResponse>(() =>
            {
                return ampAsyncClient.GetUserDetailsV3SystemApiAsync(request);
            });
            // The list holds exactly one entry, which is null if the lookup returned no user.
            principalIdList.Add(user?.PrincipalId);

            // The request is built only for PushNotification; the push call below runs whatever
            // the type.
            if (notificationType == NotificationType.PushNotification)
            {
                messageRequest = new SendPushNotificationToMobileRequest()
                {
                    PrincipalIdList = principalIdList,
                    Metadata = metadata,
                    Message = message
                };
            }
            INotificationManagerAsync nmAsyncClient = _tfcSdkClient.GetNMClientSystem();
            // A separate endpoint from SendMessagesAsync, taking the principal list, metadata and
            // message directly.
            await nmAsyncClient.SendPushNotificationToMobileAsync(messageRequest);
        }
    }
}
