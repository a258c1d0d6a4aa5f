// A stand-in for the TFC SDK's Notification Manager request and response models, in-process,
// for this project's tests and example.

using System;
using System.Collections.Generic;

namespace TFC.SDK.NM.Model
{
    public class SingleRecipientMessageRequestV2
    {
        public string Sender { get; set; }

        public string PrincipalId { get; set; }

        public string TemplateId { get; set; }

        public Dictionary<string, object> MessageParameters { get; set; }
    }

    public class MultiRecipientMessageRequestV2
    {
        public string Sender { get; set; }

        public string TemplateId { get; set; }

        public List<string> PrincipalIds { get; set; }

        public Dictionary<string, object> MessageParameters { get; set; }
    }

    public class NmResponseV2
    {
        public Guid? NotificationId { get; set; }
    }

    public class SendPushNotificationToMobileRequest
    {
        public List<string> PrincipalIdList { get; set; }

        public Metadata Metadata { get; set; }

        public string Message { get; set; }
    }

    public class Metadata
    {
    }

    public class UserEmailSubscriptionResponse
    {
        public bool? Status { get; set; }
    }
}
