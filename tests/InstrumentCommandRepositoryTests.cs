/*
 * Checks IInstrumentCommandRepository by reading queued commands back as the InstCommandMessages
 * that IInstrumentRepository.UpdateState returns for the device, the way an agent reporting its
 * state would see them. Each test instance has its own device id, so only that test's commands are
 * queued for it. The service bundle tests also check the stored bundle status through
 * GetInstrumentInfo and, for a finished upload, the mail in the NotificationOutbox stub.
 */
using System.Linq;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Model.Inst;
using TFC.SDK.AMP;
using TFC.SDK.NM;
using Xunit;

namespace Brimerel.ICSCommon.Logic.Tests
{
    public class InstrumentCommandRepositoryTests
    {
        private readonly IInstrumentCommandRepository _commands = TestHost.Resolve<IInstrumentCommandRepository>();
        private readonly IInstrumentRepository _instruments = TestHost.Resolve<IInstrumentRepository>();
        private readonly string _deviceId = TestHost.NewDeviceId();

        [Fact]
        public void AgentSeesSavedAndTestCommandsInOrder()
        {
            // The saved acquisition command is expected back as SampleListAddOnly carrying Stop,
            // and the test command as TestCommand with UserAccessUpdate set; both message ids must
            // match the ids the calls returned, in call order.
            var saved = _commands.SaveInstrumentCommand(_deviceId, new AddInstrumentCommandSMv2 { AcquisitionCommand = AcquisitionCommand.Stop }, "ann", "p-ann");
            var test = _commands.RequestTestCommand(_deviceId, "ann", "p-ann");

            // An empty state update is enough to collect the pending commands.
            var seen = _instruments.UpdateState(_deviceId, new UpdateInstrumentState()).InstCommandMessages;

            Assert.Equal(new[] { CommandType.SampleListAddOnly, CommandType.TestCommand }, seen.Select(m => m.Type));
            Assert.Equal(AcquisitionCommand.Stop, seen[0].Data.AcquisitionCommand);
            Assert.True(seen[1].Data.UserAccessUpdate);
            Assert.Equal(new[] { saved.NewCommandId, test.NewCommandId }, seen.Select(m => m.Id.MessageId));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ServiceBundleRequestIsQueuedAndPendingWhenAlmanacIsOn(bool almanac)
        {
            _instruments.UpdateAlmanacState(_deviceId, almanac);

            var result = _commands.RequestServiceBundle(_deviceId, new UploadServiceBundleRequest { RequestTargetDay = "2024-05-01" }, "ann", "p-ann");

            // Single requires exactly one queued command whatever the almanac flag, carrying the
            // requested target day.
            var command = _instruments.UpdateState(_deviceId, new UpdateInstrumentState()).InstCommandMessages.Single();
            Assert.Equal(result.NewCommandId, command.Id.MessageId);
            Assert.Equal("2024-05-01", command.Data.ServiceBundleRequest.RequestTargetDay);
            var status = _instruments.GetInstrumentInfo("ann", _deviceId, 0f, null).Info.ServiceBundleStatus;
            // A PendingTransfer status is recorded only with almanac on; with it off, no status
            // state is expected.
            Assert.Equal(almanac ? ServiceBundleState.PendingTransfer : null, status?.State);
        }

        [Theory]
        [InlineData(null, "d6f22674-d770-11e8-9f8b-f2801f1b9fd1")]
        [InlineData("Upload failed", "f0cbff76-d76f-11e8-9f8b-f2801f1b9fd1")]
        public void CompletedUploadStoresStatusAndMailsRecipients(string error, string templateId)
        {
            // Before the upload status arrives, the user gets an AMP entry, almanac is turned on
            // and the user gets notify settings for the device.
            var user = "sb" + _deviceId;
            var principalId = "p-" + user;
            AmpDirectory.AddUser(user, principalId, "Sam");
            _instruments.UpdateAlmanacState(_deviceId, true);
            TestHost.Resolve<INotifyRepository>().AddNotifySettings(_deviceId, user, false);

            _commands.UpdateServiceBundleUploadStatus(_deviceId, new UpdateServiceBundleExecutionStatus
            {
                State = ServiceBundleState.Completed,
                Error = error,
                ServiceBundleName = "sb.zip",
                ServiceBundleRequestedByUserName = user
            }, user);

            var status = _instruments.GetInstrumentInfo(user, _deviceId, 0f, null).Info.ServiceBundleStatus;
            Assert.Equal(ServiceBundleState.Completed, status.State);
            Assert.Equal(error, status.Error);
            // Exactly one mail reaches the requester: a null error picks one template and an error
            // text picks the other, with the bundle name as a parameter.
            Assert.True(TestHost.WaitFor(() => NotificationOutbox.Sent().Any(m => m.PrincipalIds.Contains(principalId))));
            var mail = NotificationOutbox.Sent().Single(m => m.PrincipalIds.Contains(principalId));
            Assert.Equal(templateId, mail.TemplateId);
            Assert.Equal("sb.zip", mail.MessageParameters["ServiceBundleName"]);
        }
    }
}
