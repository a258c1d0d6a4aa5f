/*
 * Tests IRemoteCommandService, which sends a custom action to a connected device. The action name
 * becomes the "name" parameter, and the parameters are serialized to JSON, UTF-8 encoded and sent
 * as base64 "content". A device that is not connected is expected to give an error message
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Model.Gw;
using TFC.SDK.DeviceConnect;
using Xunit;

namespace Brimerel.ICSCommon.Logic.Tests
{
    public class RemoteCommandServiceTests
    {
        private readonly IRemoteCommandService _service = TestHost.Resolve<IRemoteCommandService>();

        [Fact]
        public void ConnectedDeviceGetsActionWithBase64JsonContent()
        {
            var deviceId = TestHost.NewDeviceId();
            ConnectedDevices.Connect(deviceId);

            var response = _service.PostCustomRemoteCommand(deviceId, "p-ann", new ActionDetails { ActionName = "Restart", Parameters = new Dictionary<string, object> { { "delay", 5 } } });

            Assert.Null(response.ErrorMessage);
            var request = ConnectedDevices.Executed().Single(m => m.DeviceId == deviceId).Request;
            Assert.Equal("ICSAction", request.CommandKey);
            Assert.Equal("DEVICE", request.CommandType);
            Assert.Equal("Restart", request.Parameters["name"]);
            // Decodes the base64 content and reads the UTF-8 text back as the JSON form of the
            // parameters.
            Assert.Equal("{\"delay\":5}", Encoding.UTF8.GetString(Convert.FromBase64String((string)request.Parameters["content"])));
        }

        [Fact]
        public void UnconnectedDeviceGivesNoResponseError()
        {
            var response = _service.PostCustomRemoteCommand(TestHost.NewDeviceId(), "p-ann", new ActionDetails { ActionName = "Restart" });

            Assert.Equal("No response received", response.ErrorMessage);
        }
    }
}
