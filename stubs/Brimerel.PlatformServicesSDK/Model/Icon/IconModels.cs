// Stands in for the ICON models of Brimerel.PlatformServicesSDK (Brimerel.PlatformServicesSDK.Model.Icon):
// an instrument as ICON lists it, a user of an instrument, and the request to unlink a user.
namespace Brimerel.PlatformServicesSDK.Model.Icon
{
    public class IconInstrumentInfo
    {
        public string instrumentName { get; set; }

        public int instrumentRegistrationId { get; set; }

        public string instrumentType { get; set; }
    }

    public class IconInstrumentUser
    {
        public string username { get; set; }

        public string userRole { get; set; }
    }

    public class UnlinkUserRequest
    {
        public string instrumentToken { get; set; }

        public string requester { get; set; }

        public string userToDeactivate { get; set; }
    }
}
