/*
 * Subscription state of a recipient; Unknown is 0, so it is the default.
 */
namespace Brimerel.Adapt.Logic.ServiceModels
{
    public enum NotifyStatus
    {
        Unknown = 0,
        Subscribed = 1,
        Unsubscribed = 2
    }
}
