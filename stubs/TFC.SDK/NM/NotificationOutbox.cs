// A stand-in for the TFC SDK's Notification Manager service side, in-process, for this
// project's tests and example: it keeps and prints each notification the client is given,
// and the principals that unsubscribed from email.

using System;
using System.Collections.Generic;

namespace TFC.SDK.NM
{
    public static class NotificationOutbox
    {
        private static readonly object _lock = new object();
        private static readonly List<SentNotification> _sent = new List<SentNotification>();
        private static readonly HashSet<string> _unsubscribed = new HashSet<string>();

        /// <summary>
        /// A copy of the notifications kept so far, oldest first.
        /// </summary>
        public static List<SentNotification> Sent()
        {
            lock (_lock)
            {
                return new List<SentNotification>(_sent);
            }
        }

        /// <summary>
        /// Marks the principal as unsubscribed from email.
        /// </summary>
        public static void Unsubscribe(string principalId)
        {
            lock (_lock)
            {
                _unsubscribed.Add(principalId);
            }
        }

        internal static bool IsUnsubscribed(string principalId)
        {
            lock (_lock)
            {
                return _unsubscribed.Contains(principalId);
            }
        }

        internal static void Add(string sender, string templateId, List<string> principalIds,
            Dictionary<string, object> messageParameters, string message)
        {
            SentNotification notification = new SentNotification();
            notification.Sender = sender;
            notification.TemplateId = templateId;
            notification.PrincipalIds = principalIds == null ? new List<string>() : new List<string>(principalIds);
            notification.MessageParameters = messageParameters == null
                ? new Dictionary<string, object>()
                : new Dictionary<string, object>(messageParameters);
            notification.Message = message;

            lock (_lock)
            {
                _sent.Add(notification);
            }

            string line = "Notification Manager: template " + (templateId ?? "(push)")
                + " to " + string.Join(", ", notification.PrincipalIds);
            if (message != null)
            {
                line += ": " + message;
            }
            Console.WriteLine(line);
        }
    }

    public class SentNotification
    {
        public string Sender { get; set; }

        public string TemplateId { get; set; }

        public List<string> PrincipalIds { get; set; }

        public Dictionary<string, object> MessageParameters { get; set; }

        public string Message { get; set; }
    }
}
