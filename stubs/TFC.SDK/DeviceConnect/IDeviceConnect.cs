// A stand-in for the TFC SDK's DeviceConnect client interface, in-process, for this project's
// tests and example.

using TFC.SDK.DeviceConnect.Model;

namespace TFC.SDK.DeviceConnect
{
    public interface IDeviceConnect
    {
        RemoteCommandExecutionResponse ExecuteRemoteCommand(string deviceId, RemoteCommandExecutionRequest request);
    }
}
