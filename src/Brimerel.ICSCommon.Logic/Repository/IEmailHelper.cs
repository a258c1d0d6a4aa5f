/*
 * Declares the outbound notification contract. It covers an awaited test email that reports its
 * outcome, plus senders for instrument events, service bundle results, signature items and
 * manifest messages that return without a result. Each sender learns the kind of message through
 * NotificationType and the recipients through an address list or an email configuration string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimerel.Adapt.Logic.ServiceModels;
using Brimerel.ICSCommon.Dal.MongoDal;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Model.Signatures;
using TFC.SDK.NM.Model;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public interface IEmailHelper
    {
        Task<Adapt.BaseModel.BaseResult<Adapt.BaseModel.NullResult>> SendTestEmail(SendTestEmailNewSM info);

        void SendEventsNotification(InstrumentInfo info, NotificationType notificationType, InstrumentEvent instEvent, List<string> emailList, DetailErrorEvent detailErrorEvent = null);

        void SendServiceBundleNotification(NotificationType notificationType, List<string> emailList, string serviceBundleName,
            string ServiceBundleRequestedByUserName, string deviceId);

        void Send1SSignatureItemNotification(SignatureBroadcast sigBroadcast, string emailConfig);

        void SendManifestErrorNotificationAsync(NotificationType notificationType, string emailConfig,
            Dictionary<string, object> messageParameters);

        void SendManifest1CEventsPushNotification(NotificationType notificationType, string emailConfig, Metadata metadata, string message);
    }

    /// <summary>
    /// Values are implicit, 0 through 7 in declared order, so any stored or compared number depends
    /// on this order.
    /// </summary>
    public enum NotificationType
    {
        //Don't reorder these:
        Error, SequenceComplete, ServiceBundleComplete, ServiceBundleFailure, ManifestErrorNotification, Manifest1CEventNotification, PushNotification, Signature1SErrorNotification
    }
}
