/*
 * Drives IEmailHelper and checks what reached the in-process NotificationOutbox stub. User()
 * registers an AMP user whose name is a prefix plus the test's device id and whose principal id is
 * "p-" plus that name, and it also sets the device's almanac flag. Mail() then polls the outbox
 * for a notification naming that principal. Tying names to a fresh device id keeps each test's
 * mails apart in the shared static outbox.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Model.Signatures;
using TFC.SDK.AMP;
using TFC.SDK.NM;
using TFC.SDK.NM.Model;
using Xunit;

namespace Brimerel.ICSCommon.Logic.Tests
{
    public class EmailHelperTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own device id and its
        /// own user names.
        /// </summary>
        private readonly IEmailHelper _email = TestHost.Resolve<IEmailHelper>();
        private readonly string _deviceId = TestHost.NewDeviceId();

        [Fact]
        public void SequenceMailHasLocalTimeAndSequence()
        {
            var user = User("seq", true);
            var info = new InstrumentInfo { DeviceId = _deviceId, AcquisitionStationName = "LC-MS 3", InstTimeZoneInfo = new InstTimeZoneInfo { Id = "Europe/Berlin", StandardAbbreviation = "CET" } };
            // The event is at 12:00 UTC on 15 January 2024, and Europe/Berlin is one hour ahead in
            // winter, so the expected EventTime is 13:00 local followed by " (CET)".
            var sequence = new InstrumentEvent { EventTimestamp = new DateTimeOffset(2024, 1, 15, 12, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds(), DetailSequenceActivity = new DetailSequenceActivityEvent { SampleCountTotal = 12 } };

            _email.SendEventsNotification(info, NotificationType.SequenceComplete, sequence, new List<string> { user });

            var mail = Mail(user);
            Assert.Equal("LC-MS 3", mail.MessageParameters["DeviceName"]);
            // Concatenating the DateTime formats it with the current culture, so the expected text
            // follows whatever culture the tests run under.
            Assert.Equal(new DateTime(2024, 1, 15, 13, 0, 0) + " (CET)", mail.MessageParameters["EventTime"]);
            Assert.Equal(12, mail.MessageParameters["SampleCount"]);
        }

        [Fact]
        public void NothingIsSentWhileAlmanacIsOff()
        {
            var user = User("off");
            var sequence = new InstrumentEvent { DetailSequenceActivity = new DetailSequenceActivityEvent() };

            _email.SendEventsNotification(new InstrumentInfo { DeviceId = _deviceId }, NotificationType.SequenceComplete, sequence, new List<string> { user });
            // The user is both the only recipient and the requester here, and almanac is off for
            // the device, so neither call should produce a mail.
            _email.SendServiceBundleNotification(NotificationType.ServiceBundleComplete, new List<string> { user }, "off", user, _deviceId);

            // Passing means no mail for the user showed up within 500 ms; it cannot rule out one
            // arriving later.
            Assert.False(TestHost.WaitFor(() => NotificationOutbox.Sent().Any(m => m.PrincipalIds.Contains("p-" + user)), 500));
        }

        [Fact]
        public void SignatureMailGoesToConfiguredUsers()
        {
            var first = User("sig1");
            var second = User("sig2");
            var config = Path.GetTempFileName();
            File.WriteAllText(config, $"[\"{first}\", \"{second}\"]");

            // The config file is deleted as soon as the call returns, so the test relies on the
            // user list being read during the call.
            _email.Send1SSignatureItemNotification(new SignatureBroadcast { InstrumentSerialNumber = "SN-42" }, config);
            File.Delete(config);

            var mail = Mail(first);
            Assert.Equal("3bf99634-de39-4aad-b9e7-2e7d567769d0", mail.TemplateId);
            // Both principals in one notification, in file order, means a single multi-recipient
            // message rather than one per user.
            Assert.Equal(new[] { "p-" + first, "p-" + second }, mail.PrincipalIds);
            Assert.Equal("SN-42", mail.MessageParameters["instrumentSerialNumber"]);
        }

        /// <summary>
        /// Each type maps to a fixed template id; PushNotification sent through this method is
        /// still expected as a templated mail, not as a mobile push.
        /// </summary>
        [Theory]
        [InlineData(NotificationType.ManifestErrorNotification, "ffe621df-c59c-4560-b5e1-be7517e6695b")]
        [InlineData(NotificationType.Manifest1CEventNotification, "1da66b9d-108d-4939-b735-b43efaaeccc6")]
        [InlineData(NotificationType.Signature1SErrorNotification, "88430e07-d028-45f3-a8e2-d788a7c1ac51")]
        [InlineData(NotificationType.PushNotification, "6745d2ef-a625-47e2-945b-55381fb2e512")]
        public void ManifestMailUsesTheTemplateOfItsType(NotificationType type, string templateId)
        {
            var user = User("manifest");

            _email.SendManifestErrorNotificationAsync(type, user, new Dictionary<string, object> { { "FileName", "run1.raw" } });

            var mail = Mail(user);
            Assert.Equal(templateId, mail.TemplateId);
            Assert.Equal("run1.raw", mail.MessageParameters["FileName"]);
        }

        [Fact]
        public void PushNotificationCarriesTheMessage()
        {
            var user = User("push");

            _email.SendManifest1CEventsPushNotification(NotificationType.PushNotification, user, new Metadata(), "Run 1 finished");

            // In the outbox only mobile push entries carry a Message, so this also shows the push
            // path was taken.
            Assert.Equal("Run 1 finished", Mail(user).Message);
        }

        /// <summary>
        /// Fails the test when no notification for the user's principal arrives within WaitFor's
        /// default time; otherwise it returns the oldest match.
        /// </summary>
        private static SentNotification Mail(string user)
        {
            Assert.True(TestHost.WaitFor(() => NotificationOutbox.Sent().Any(m => m.PrincipalIds.Contains("p-" + user))));
            return NotificationOutbox.Sent().First(m => m.PrincipalIds.Contains("p-" + user));
        }

        /// <summary>
        /// AddUser replaces an entry of the same name, and the almanac flag is set for the whole
        /// device on each call, so the last User() call in a test decides it.
        /// </summary>
        private string User(string name, bool almanac = false)
        {
            var user = name + _deviceId;
            AmpDirectory.AddUser(user, "p-" + user, name);
            TestHost.Resolve<IInstrumentRepository>().UpdateAlmanacState(_deviceId, almanac);
            return user;
        }
    }
}
