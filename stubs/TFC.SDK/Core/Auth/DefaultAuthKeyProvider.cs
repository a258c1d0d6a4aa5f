// A stand-in for the TFC SDK's default auth key provider, in-process, for this project's
// tests and example. It only keeps the credentials; a null principal id means a system client.

using TFC.SDK.Core.Auth.Interface;

namespace TFC.SDK.Core.Auth
{
    public class DefaultAuthKeyProvider : IMutableAuthKeyProvider
    {
        public string ServiceId { get; private set; }

        public string PrincipalId { get; private set; }

        public void setCredentials(string serviceId, string principalId)
        {
            ServiceId = serviceId;
            PrincipalId = principalId;
        }
    }
}
