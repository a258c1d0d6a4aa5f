// A stand-in for the TFC SDK's Notification Manager client interface, in-process, for this
// project's tests and example.

using System.Threading.Tasks;
using TFC.SDK.NM.Model;

namespace TFC.SDK.NM
{
    public interface INotificationManagerAsync
    {
        Task<NmResponseV2> SendMessageAsync(SingleRecipientMessageRequestV2 request);

        Task SendMessagesAsync(MultiRecipientMessageRequestV2 request);

        Task SendPushNotificationToMobileAsync(SendPushNotificationToMobileRequest request);

        Task<UserEmailSubscriptionResponse> GetEmailSubscriptionAsync();
    }
}
