// Stands in for the ICON system client of Brimerel.PlatformServicesSDK (Brimerel.PlatformServicesSDK.IconApi).
// The project only registers it, so it has no members besides the constructor the container calls.
namespace Brimerel.PlatformServicesSDK.IconApi
{
    public interface IIconSystemClient
    {
    }

    public class IconSystemClient : IIconSystemClient
    {
        public IconSystemClient(string baseUri, string serviceId)
        {
        }
    }
}
