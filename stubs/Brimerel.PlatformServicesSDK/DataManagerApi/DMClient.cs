// Stands in for the DataManager client of Brimerel.PlatformServicesSDK (Brimerel.PlatformServicesSDK.DataManagerApi).
// The project only registers it, so it has no members besides the constructor the container calls.
namespace Brimerel.PlatformServicesSDK.DataManagerApi
{
    public interface IDMClient
    {
    }

    public class DMClient : IDMClient
    {
        public DMClient(string baseUri, string serviceId)
        {
        }
    }
}
