// A stand-in for the TFC SDK's DeviceConnect client, in-process, for this project's tests and
// example. A command to a device in ConnectedDevices is kept there and answered with a new
// execution id; any other device doesn't answer (no execution id).

using System.Net.Http;
using TFC.SDK.Core.Auth.Interface;
using TFC.SDK.DeviceConnect.Model;

namespace TFC.SDK.DeviceConnect
{
    public class DeviceConnectClient : IDeviceConnect
    {
        // The base URI, the credentials and the HTTP client are taken for the real client's
        // signature only.
        public DeviceConnectClient(string baseUri, IMutableAuthKeyProvider authKeyProvider, HttpClient httpClient)
        {
        }

        public RemoteCommandExecutionResponse ExecuteRemoteCommand(string deviceId, RemoteCommandExecutionRequest request)
        {
            RemoteCommandExecutionResponse response = new RemoteCommandExecutionResponse();
            response.CommandExecutionId = ConnectedDevices.Execute(deviceId, request);
            return response;
        }
    }
}
