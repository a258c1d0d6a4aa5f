// A stand-in for the TFC SDK's DeviceConnect remote command models, in-process, for this
// project's tests and example.

using System.Collections.Generic;

namespace TFC.SDK.DeviceConnect.Model
{
    public class RemoteCommandExecutionRequest
    {
        public string CommandKey { get; set; }

        public string CommandType { get; set; }

        public Dictionary<string, object> Parameters { get; set; }
    }

    public class RemoteCommandExecutionResponse
    {
        public string CommandExecutionId { get; set; }
    }
}
