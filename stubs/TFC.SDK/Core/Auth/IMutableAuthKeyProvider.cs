// A stand-in for the TFC SDK's auth key provider interface, in-process, for this project's
// tests and example.

namespace TFC.SDK.Core.Auth.Interface
{
    public interface IMutableAuthKeyProvider
    {
        void setCredentials(string serviceId, string principalId);
    }
}
