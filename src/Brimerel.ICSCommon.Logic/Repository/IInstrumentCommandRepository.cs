/*
 * Records commands for a device on behalf of a user: custom instrument commands, service bundle
 * requests and test commands, each returning an AddCommandResult.
 */
using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public interface IInstrumentCommandRepository
    {
        AddCommandResult SaveInstrumentCommand(string deviceId, AddInstrumentCommandSMv2 addInstrumentCommand, string userName, string userPrincipalId);
        AddCommandResult RequestServiceBundle(string deviceId, UploadServiceBundleRequest serviceBundleRequest, string userName, string userPrincipalId);
        /// <summary>
        /// Upload status updates return nothing and take only a user name, with no principal id.
        /// </summary>
        void UpdateServiceBundleUploadStatus(string deviceId, UpdateServiceBundleExecutionStatus commandStatus, string userName);
        AddCommandResult RequestTestCommand(string deviceId, string userName, string userPrincipalId);
    }
}
