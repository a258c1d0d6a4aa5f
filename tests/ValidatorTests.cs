/*
 * Checks the static request validators. Most of them return null when the request passes and
 * otherwise an error text that the tests match exactly or by fragment. The ValidatorForNotify
 * methods return a bool instead and put their message in the BaseResult they are given. Each case
 * leaves out or breaks one field so that a single rule fails. The Event helper builds an event
 * that carries a value, a timestamp and a local id but none of the category-specific detail
 * objects.
 */
using System.Collections.Generic;
using Brimerel.Adapt.BaseModel;
using Brimerel.Adapt.Logic.ServiceModels;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Logic.Validator;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Model.Security;
using Brimerel.PlatformServicesSDK.Model.DM;
using Xunit;

namespace Brimerel.ICSCommon.Logic.Tests
{
    public class ValidatorTests
    {
        [Fact]
        public void AgentRequestsAreChecked()
        {
            Assert.Null(InstrumentValidator.ValidateUpdateState(new UpdateInstrumentState { ActiveUserPrincipalId = "p" }));
            Assert.Equal("ActiveUserPrincipalId is null", InstrumentValidator.ValidateUpdateState(new UpdateInstrumentState()));
            // The configured instrument has only an id and a type, so the missing description is
            // reported.
            Assert.Equal("updateInstrumentState.Description is required", InstrumentValidator.ValidateInstConfigured(new UpdateInstConfiguredRequest { Configured = new[] { new InstConfigured { Id = "1", InstrumentType = "GC" } } }));
            Assert.Equal("AcquisitionCommand is None", InstrumentCommandValidator.ValidateInstrumentCommand("7", new AddInstrumentCommandSMv2()));
            // Only RequestTargetDay is set, to a day that does not exist because 2023 is not a
            // leap year; the expected error names the RequestStartDay format.
            Assert.Equal("RequestStartDay format should be YYYY-MM-DD", InstrumentCommandValidator.ValidateUploadServiceBundleRequest("7", new UploadServiceBundleRequest { RequestTargetDay = "2023-02-29" }));
            Assert.Equal("realTimeLastRt < 0", IconDashboardValidator.ValidateRequest(-0.1f));
        }

        [Theory]
        [InlineData("42", true)]
        [InlineData("0", false)]
        [InlineData("99999999999", false)]
        [InlineData(null, false)]
        public void DeviceIdIsAPositiveWholeNumber(string deviceId, bool valid)
        {
            Assert.Equal(valid ? null : "deviceId is invalid", DeviceIdValidator.Validate(deviceId));
        }

        /// <summary>
        /// The Event helper sets no detail object, so each category fails on the detail it requires
        /// and None fails on the category itself; Contains is used because each message comes back
        /// wrapped in the list format shown below.
        /// </summary>
        [Theory]
        [InlineData(EventCategory.Sequence, "SequenceActivity but SequenceEventDetail is null")]
        [InlineData(EventCategory.RemoteCommand, "RemoteCommandDetail is null")]
        [InlineData(EventCategory.Error, "ErrorEventDetail is null")]
        [InlineData(EventCategory.Calibration, "CalibrationDetail is null")]
        [InlineData(EventCategory.Maintenance, "DetailMaintenance is null")]
        [InlineData(EventCategory.Agent, "DetailAgentActivity is null")]
        [InlineData(EventCategory.ShareWithService, "DetailShareWithService is null")]
        [InlineData(EventCategory.StackConfigurationChange, "DetailInstConfiguration is null")]
        [InlineData(EventCategory.SoftwareChanged, "SoftwareChanged is null")]
        [InlineData(EventCategory.PowerCycle, "PowerCycle is null")]
        [InlineData(EventCategory.None, "EventCategory is not specified")]
        public void EventNeedsTheDetailOfItsCategory(EventCategory category, string expected)
        {
            Assert.Contains(expected, InstrumentEventsValidator.ValidateAddInstrumentEvents(new List<AddInstrumentEvent> { Event(category, 5) }));
        }

        [Fact]
        public void EventErrorsAreListedWithTheirTimestamp()
        {
            // The blank value at timestamp 5 and the zero timestamp each add ",invalid event '…',
            // timestamp:N" in input order, while the valid event at 6 adds nothing, which is why
            // the text starts with a comma.
            Assert.Equal(",invalid event 'EventValue is required', timestamp:5,invalid event 'EventTimestamp is required', timestamp:0",
                InstrumentEventsValidator.ValidateAddInstrumentEvents(new List<AddInstrumentEvent> { Event(EventCategory.CustomerNote, 5, " "), Event(EventCategory.CustomerNote, 6), Event(EventCategory.CustomerNote, 0) }));
        }

        [Theory]
        [InlineData("42", "Ann@Lab.com", null)]
        [InlineData("x", "ann@lab.com", "DeviceId is invalid")]
        [InlineData("42", null, "Invalid email address")]
        [InlineData("42", "ann@lab", "ann@lab is invalid")]
        public void SavedNotifyEmailMustBeValid(string deviceId, string email, string expected)
        {
            Assert.Equal(expected, ValidatorForNotifySettings.ValidateSaveNotifyEmail(deviceId, email));
        }

        [Theory]
        [InlineData("ann@lab.com", InstIconUserRole.USER, null)]
        [InlineData("boss@lab.com", InstIconUserRole.Administrator, null)]
        [InlineData("boss@lab.com", InstIconUserRole.INSTRUMENT_ADMIN, "Insufficient privileges. Only Admin can change others' settings.")]
        [InlineData(" ", InstIconUserRole.Administrator, "Username is blank")]
        public void OnlyAnAdminUpdatesOthersNotifySettings(string loggedIn, InstIconUserRole role, string expected)
        {
            var security = new InstSecurityAdapt { Users = new List<InstUserAdapt> { new InstUserAdapt { UserName = "Boss@Lab.com", UserRole = role } } };

            Assert.Equal(expected, ValidatorForNotifySettings.ValidateUpdateNotifyEmail("42", new UserNotificationSetting { Email = "ann@lab.com" }, loggedIn, security));
        }

        [Fact]
        public void NotifyRequestsAreChecked()
        {
            var ret = new BaseResult();
            Assert.False(ValidatorForNotify.ValidateUpdateNotifyEmail(new UpdateNotifyEmailsSM { DeviceId = "42", NotifyEmails = new[] { "ann@lab.com", "bob", "cy@" } }, ret));
            Assert.Equal("bob is invalidcy@ is invalid", ret.Error);
            Assert.False(ValidatorForNotify.ValidateSendTestEmail(new SendTestEmailSM(), new BaseResult()));
            // A device id that is not numeric fails, while "1" passes.
            Assert.False(ValidatorForNotify.ValidateSendTestEmailNew(new SendTestEmailNewSM { DeviceId = "one" }, new BaseResult()));
            Assert.True(ValidatorForNotify.ValidateSendTestEmailNew(new SendTestEmailNewSM { DeviceId = "1" }, new BaseResult()));
        }

        [Theory]
        [InlineData(59, "durationInSeconds is less than minimum 60")]
        [InlineData(60, null)]
        [InlineData(172800, null)]
        [InlineData(172801, "durationInSeconds is more than maximum 172800")]
        public void MultipartUploadLastsOneMinuteToTwoDays(int seconds, string expected)
        {
            // Both bounds are inclusive: 60 seconds is one minute and 172800 is 48 hours.
            Assert.Equal(expected, ValidateDmGwRequests.ValidateMultiPartUploadRequest(new MultipartUploadRequest { parentAssetId = "a", filename = "f", durationInSeconds = seconds }, "ann"));
        }

        [Fact]
        public void FileManagerRequestsNameTheirMissingField()
        {
            // A whitespace user name counts as missing, and an empty etags list fails in the same
            // way as a missing one.
            Assert.Equal("Username is required", ValidateDmGwRequests.ValidateCreateFolder(new NewDMFolderInfo { folderName = "f" }, " "));
            Assert.Equal("Folder name not specified", ValidateDmGwRequests.ValidateCreateFolder(new NewDMFolderInfo(), "ann"));
            Assert.Equal("etags is required", ValidateDmGwRequests.ValidateMultiPartUploadComplete(new MultipartUploadCompleteRequest { etags = new List<string>() }));
            Assert.Equal("Metadata not specified", ValidateDmGwRequests.ValidateUpdateFileMetadata(new UpdateFileMetadataRequest { AssetId = "a" }));
        }

        private static AddInstrumentEvent Event(EventCategory category, long timestamp, string value = "v")
        {
            return new AddInstrumentEvent { EventCategory = category, EventValue = value, EventTimestamp = timestamp, LocalId = "l" };
        }
    }
}
