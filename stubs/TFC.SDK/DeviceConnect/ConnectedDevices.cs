// A stand-in for the TFC SDK's DeviceConnect service side, in-process, for this project's
// tests and example: the devices that answer, and the remote commands they were given.

using System;
using System.Collections.Generic;
using TFC.SDK.DeviceConnect.Model;

namespace TFC.SDK.DeviceConnect
{
    public static class ConnectedDevices
    {
        private static readonly object _lock = new object();
        private static readonly HashSet<string> _devices = new HashSet<string>();
        private static readonly List<ExecutedCommand> _executed = new List<ExecutedCommand>();

        /// <summary>
        /// Marks the device as connected: its remote commands are answered from now on.
        /// </summary>
        public static void Connect(string deviceId)
        {
            lock (_lock)
            {
                _devices.Add(deviceId);
            }
        }

        /// <summary>
        /// A copy of the commands executed on connected devices so far, oldest first.
        /// </summary>
        public static List<ExecutedCommand> Executed()
        {
            lock (_lock)
            {
                return new List<ExecutedCommand>(_executed);
            }
        }

        /// <summary>
        /// Keeps the command and answers a new execution id, or null when the device is not connected.
        /// </summary>
        internal static string Execute(string deviceId, RemoteCommandExecutionRequest request)
        {
            RemoteCommandExecutionRequest copy = new RemoteCommandExecutionRequest();
            copy.CommandKey = request.CommandKey;
            copy.CommandType = request.CommandType;
            copy.Parameters = request.Parameters == null ? null : new Dictionary<string, object>(request.Parameters);

            lock (_lock)
            {
                if (deviceId == null || !_devices.Contains(deviceId))
                {
                    return null;
                }
                ExecutedCommand command = new ExecutedCommand();
                command.DeviceId = deviceId;
                command.Request = copy;
                command.CommandExecutionId = Guid.NewGuid().ToString();
                _executed.Add(command);
                return command.CommandExecutionId;
            }
        }
    }

    public class ExecutedCommand
    {
        public string DeviceId { get; set; }

        public RemoteCommandExecutionRequest Request { get; set; }

        public string CommandExecutionId { get; set; }
    }
}
