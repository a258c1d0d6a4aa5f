// Stands in for the platform logger of Brimerel.PlatformServicesSDK (Brimerel.PlatformServicesSDK.Model.Logging).
// The project only registers it, so it has no members.
namespace Brimerel.PlatformServicesSDK.Model.Logging
{
    public interface ISimplePlatformLogger
    {
    }

    public class SimplePlatformLogger : ISimplePlatformLogger
    {
    }
}
