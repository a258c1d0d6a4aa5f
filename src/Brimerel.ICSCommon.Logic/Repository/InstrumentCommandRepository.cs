/*
 * Queues commands for an instrument and records the progress of service-bundle uploads. Each
 * request method builds an InstCommand stamped with the requester and the current Unix time,
 * inserts it for the device and returns the stored message id in an AddCommandResult. A
 * service-bundle request also resets the device's upload status through
 * UpdateServiceBundleUploadStatus. That method writes only for instruments whose Almanac state is
 * set, then starts a background email and logs metrics once the bundle completes.
 */
using Brimerel.ICSCommon.Dal.MongoDal;
using Brimerel.ICSCommon.Logic.Mapper;
using Brimerel.ICSCommon.Model.Basic;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Util.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public class InstrumentCommandRepository : IInstrumentCommandRepository
    {
        readonly IInstCommandDal _commandDal;
        readonly IInstrumentInfoDal _infoDal;
        readonly IAppLogger _appLogger;
        readonly IEmailHelper _emailHelper;
        readonly INotifyRepository _notifyRepo;

        public InstrumentCommandRepository(IInstCommandDal commandDal,
            IInstrumentInfoDal infoDal, 
            IAppLogger appLogger,
            IEmailHelper emailHelper,
            INotifyRepository notifyRepo)
        {
            _commandDal = commandDal;
            _infoDal = infoDal;
            _appLogger = appLogger;
            _emailHelper = emailHelper;
            _notifyRepo = notifyRepo;
        }

        /// <summary>
        /// Only the acquisition command is copied from the request into the command data, and the
        /// command type is fixed to SampleListAddOnly.
        /// </summary>
        public AddCommandResult SaveInstrumentCommand(string deviceId, AddInstrumentCommandSMv2 addInstrumentCommand, string userName, string userPrincipalId)
        {
            var ret = new AddCommandResult();

            var timestamp = UnixTimeUtil.UnixTimeNow();
            var instCommand = new InstCommand()
            {
                RequestedBy = userName,
                RequestedByPrincipalId = userPrincipalId,
                RequestedTime = timestamp,
                Type = CommandType.SampleListAddOnly
            };

            _infoDal.GetByDeviceId(deviceId);

            instCommand.Data = new CommandData();
            instCommand.Data.AcquisitionCommand = addInstrumentCommand.AcquisitionCommand;

            var result = _commandDal.Insert(deviceId, instCommand);

            ret.NewCommandId = result.Id.MessageId;

            return ret;
        }

        public AddCommandResult RequestServiceBundle(string deviceId, UploadServiceBundleRequest serviceBundleRequest, string userName, string userPrincipalId)
        {
            var ret = new AddCommandResult();

            var timestamp = UnixTimeUtil.UnixTimeNow();
            var instCommand = new InstCommand()
            {
                RequestedBy = userName,
                RequestedByPrincipalId = userPrincipalId,
                RequestedTime = timestamp,
                Type = CommandType.ServiceBundle,
                Data = new CommandData
                {
                    ServiceBundleRequest = serviceBundleRequest
                }
            };

            // The command is inserted before the status reset, so the returned id exists even when
            // the reset is skipped for an instrument not synced via Almanac.
            var result = _commandDal.Insert(deviceId, instCommand);

            ret.NewCommandId = result.Id.MessageId;

            UpdateServiceBundleUploadStatus(deviceId, new UpdateServiceBundleExecutionStatus
            {
                State = ServiceBundleState.PendingTransfer
            }, userName);   // overwrites the statuses from a previous Service bundle request

            return ret;
        }

        public AddCommandResult RequestTestCommand(string deviceId, string userName, string userPrincipalId)
        {
            var ret = new AddCommandResult();

            var timestamp = UnixTimeUtil.UnixTimeNow();
            // The test command's only data is UserAccessUpdate set to true.
            var instCommand = new InstCommand()
            {
                RequestedBy = userName,
                RequestedByPrincipalId = userPrincipalId,
                RequestedTime = timestamp,
                Type = CommandType.TestCommand,
                Data = new CommandData
                {
                    UserAccessUpdate = true
                }
            };

            var result = _commandDal.Insert(deviceId, instCommand);

            ret.NewCommandId = result.Id.MessageId;

            return ret;
        }

        public void UpdateServiceBundleUploadStatus(string deviceId, UpdateServiceBundleExecutionStatus commandStatus, string userName)
        {
            if (!_infoDal.GetAlmanacState(deviceId))
            {
                // No need to save this status or proceed any further if the instrument is not yet synced via Almanac
                return;
            }

            var dalState = ServiceBundleUploadStatusMapper.ToCommandExecutionStatus(commandStatus);
            // LastUpdated is assigned after mapping and before saving, so the stored value is the
            // time of this call.
            dalState.LastUpdated = UnixTimeUtil.UnixTimeNow();

            _infoDal.UpdateServiceBundleUploadStatus(deviceId, dalState);

            // The email is started before the completion log and is not waited on, so this method
            // can return before any mail is sent.
            SendEmail(commandStatus, deviceId);

            if (dalState.State == ServiceBundleState.Completed)
            {
                // The error count is 0 or 1 because the status holds a single error string, and a
                // null warnings list counts as 0.
                _appLogger.LogMM(userName, deviceId, dalState.ShareWithServiceType.ToString(), new Dictionary<string, string>
                {
                    { "shareWithServiceType", dalState.ShareWithServiceType.ToString() },
                    { "warningsCount" , dalState.Warnings == null ? "0": dalState.Warnings.Count.ToString() },
                    { "errorCount" , dalState.Error == null? "0" : "1" }
                });
            }
        }

        void SendEmail(UpdateServiceBundleExecutionStatus commandStatus, string deviceId)
        {
            // Runs on the thread pool without being awaited, so failures inside the task do not
            // reach the caller. Mail goes out only for a completed bundle shared as
            // BundleUploadOnly. An empty or null Error selects the completion notice, and anything
            // else selects the failure notice.
            Task.Run(() =>
            {
                if (commandStatus?.State == ServiceBundleState.Completed &&
                    commandStatus?.ShareWithServiceType == ShareWithServiceType.BundleUploadOnly)
                {
                    var notificationType = string.IsNullOrEmpty(commandStatus.Error) ?
                        NotificationType.ServiceBundleComplete : NotificationType.ServiceBundleFailure;
                    var emailRecipients =
                        _notifyRepo.GetEmailRecipientsForNotificationType(
                            notificationType, commandStatus.ServiceBundleRequestedByUserName, deviceId);

                    _emailHelper.SendServiceBundleNotification(
                        notificationType, emailRecipients,
                        commandStatus.ServiceBundleName, commandStatus.ServiceBundleRequestedByUserName, deviceId);
                }
            });
        }
    }

    /// <summary>
    /// Holds the result of a command request. Assigning Error, even to null, clears the success
    /// flag, which starts as true.
    /// </summary>
    public class AddCommandResult
    {
        private string _error;

        public long NewCommandId { get; set; }

        public string Error
        {
            get { return _error; }
            set
            {
                _error = value;
                IsSuccess = false;
            }
        }

        private bool IsSuccess { get; set; } = true;
    }
}
