// A stand-in for the TFC SDK's Notification Manager client, in-process, for this project's
// tests and example. Each message is kept in NotificationOutbox and printed; the email
// subscription is answered for the client's principal from NotificationOutbox and AmpDirectory.

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using TFC.SDK.AMP;
using TFC.SDK.Core.Auth;
using TFC.SDK.Core.Auth.Interface;
using TFC.SDK.NM.Model;

namespace TFC.SDK.NM
{
    public class NotificationManagerAsyncClient : INotificationManagerAsync
    {
        private readonly IMutableAuthKeyProvider _authKeyProvider;

        // The base URI and the HTTP client are taken for the real client's signature only.
        public NotificationManagerAsyncClient(string baseUri, IMutableAuthKeyProvider authKeyProvider, HttpClient httpClient)
        {
            _authKeyProvider = authKeyProvider;
        }

        public Task<NmResponseV2> SendMessageAsync(SingleRecipientMessageRequestV2 request)
        {
            List<string> principalIds = new List<string>();
            principalIds.Add(request.PrincipalId);
            NotificationOutbox.Add(request.Sender, request.TemplateId, principalIds, request.MessageParameters, null);
            NmResponseV2 response = new NmResponseV2();
            response.NotificationId = Guid.NewGuid();
            return Task.FromResult(response);
        }

        public Task SendMessagesAsync(MultiRecipientMessageRequestV2 request)
        {
            NotificationOutbox.Add(request.Sender, request.TemplateId, request.PrincipalIds, request.MessageParameters, null);
            return Task.CompletedTask;
        }

        public Task SendPushNotificationToMobileAsync(SendPushNotificationToMobileRequest request)
        {
            NotificationOutbox.Add(null, null, request.PrincipalIdList, null, request.Message);
            return Task.CompletedTask;
        }

        public Task<UserEmailSubscriptionResponse> GetEmailSubscriptionAsync()
        {
            string principalId = null;
            DefaultAuthKeyProvider provider = _authKeyProvider as DefaultAuthKeyProvider;
            if (provider != null)
            {
                principalId = provider.PrincipalId;
            }
            if (principalId == null)
            {
                return Task.FromException<UserEmailSubscriptionResponse>(
                    new InvalidOperationException("The email subscription needs a user's principal id, not a system client"));
            }

            AmpUser user = AmpDirectory.FindByPrincipalId(principalId);
            if (user == null)
            {
                return Task.FromException<UserEmailSubscriptionResponse>(
                    new InvalidOperationException("AMP user not found for principal id '" + principalId + "'"));
            }

            UserEmailSubscriptionResponse response = new UserEmailSubscriptionResponse();
            response.Status = NotificationOutbox.IsUnsubscribed(principalId);
            return Task.FromResult(response);
        }
    }
}
