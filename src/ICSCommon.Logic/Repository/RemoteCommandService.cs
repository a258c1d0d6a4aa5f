/*
 * Sends a named custom action to a device as a remote command through the DeviceConnect client,
 * acting as the given user.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Brimerel.ICSCommon.Model.Gw;
using TFC.SDK.DeviceConnect.Model;
using System.Text;

namespace Brimerel.ICSCommon.Logic.Repository {

    public class RemoteCommandService : IRemoteCommandService {
        const string ActionCommandKey = "ICSAction";
        const string ActionCommandType = "DEVICE" ;
        readonly ITFCSDKFactory _tfcsdkFactory;
  
        public RemoteCommandService(ITFCSDKFactory tfcsdkFactory) {
            _tfcsdkFactory = tfcsdkFactory;
        }

        public ICSCommandResponse PostCustomRemoteCommand(string deviceId, string userPrincipalId, ActionDetails actiondetails) {
            ICSCommandResponse commandResponse = new ICSCommandResponse();
            RemoteCommandExecutionRequest executionRequest = new RemoteCommandExecutionRequest();
            executionRequest.CommandKey = ActionCommandKey;
            executionRequest.CommandType = ActionCommandType;
            executionRequest.Parameters = new Dictionary<string, object>();
            executionRequest.Parameters["name"] = actiondetails.ActionName;

            // The parameters travel as Base64 of their UTF-8 JSON: a dictionary with a = 1
            // serializes to {"a":1} and is sent as eyJhIjoxfQ==.
            var content= JsonConvert.SerializeObject(actiondetails.Parameters);
            var base64Content = Convert.ToBase64String(Encoding.UTF8.GetBytes(content));
            executionRequest.Parameters["content"] = base64Content;

            var executionResponse = _tfcsdkFactory.GetDeviceConnectClientSSO(userPrincipalId).ExecuteRemoteCommand(deviceId, executionRequest);
 
            // Only a null or empty CommandExecutionId is reported, as ErrorMessage; otherwise the
            // response comes back with no field set by this method.
            if(string.IsNullOrEmpty(executionResponse.CommandExecutionId)) {
                commandResponse.ErrorMessage = "No response received";
            }
            return commandResponse;
        }
    }
}
