/*
 * Tests INotifyRepository, which keeps per-device lists of users to notify about instrument
 * events. The User helper registers an AMP user whose principal id is "p-" plus the name, and the
 * Add helper subscribes users without a test mail. The tests check case handling, subscription
 * status, admin flags, principal lookup on update, removal, per-type recipient scopes and the test
 * email. Recipients and settings are read back in the order they were added.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.Adapt.BaseModel;
using Brimerel.Adapt.Logic.ServiceModels;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Model.Security;
using MongoDB.Driver;
using TFC.SDK.AMP;
using TFC.SDK.NM;
using Xunit;

namespace Brimerel.ICSCommon.Logic.Tests
{
    public class NotifyRepositoryTests
    {
        private readonly INotifyRepository _notify = TestHost.Resolve<INotifyRepository>();
        private readonly string _deviceId = TestHost.NewDeviceId();

        [Fact]
        public void UserIsAddedLowerCasedOnceWithTestEmail()
        {
            var user = User("add");
            TestHost.Resolve<IInstrumentRepository>().UpdateAlmanacState(_deviceId, true);

            // Adding the upper-cased name returns true and the lower-case repeat returns false.
            // The stored email is expected in lower case, and only one test mail is expected.
            Assert.True(_notify.AddNotifySettings(_deviceId, user.ToUpper(), true));
            Assert.False(_notify.AddNotifySettings(_deviceId, user, true));

            Assert.Equal(user, _notify.GetNotifySettingDetail(_deviceId).Settings.Single().Email);
            var mail = Assert.Single(NotificationOutbox.Sent(), m => m.PrincipalIds.Contains("p-" + user));
            Assert.Equal("11f4996b-8560-4ac7-9b54-82db3844f3d5", mail.TemplateId);
        }

        [Fact]
        public void SettingDetailHasSubscriptionStatusAndAdminFlag()
        {
            var admin = User("admin");
            var leaver = User("leaver");
            // This AMP user has no principal id and is expected to report Unknown status. The
            // "gone" user is never put in AMP, so it is Unknown too.
            var noPrincipal = "nopid" + _deviceId;
            AmpDirectory.AddUser(noPrincipal, null, "Nop");
            // Unsubscribing the leaver's principal in the outbox is what makes the leaver's status
            // read Unsubscribed.
            NotificationOutbox.Unsubscribe("p-" + leaver);
            // The admin name is stored upper-cased in the security document, yet IsAdmin is
            // expected true, so names are matched without regard to case. The leaver's USER role
            // gives false.
            TestHost.Database.GetCollection<InstSecurityAdapt>("instSecurity").InsertOne(new InstSecurityAdapt
            {
                DeviceId = _deviceId,
                Users = new List<InstUserAdapt> { new InstUserAdapt { UserName = admin.ToUpper(), UserRole = InstIconUserRole.Administrator }, new InstUserAdapt { UserName = leaver, UserRole = InstIconUserRole.USER } }
            });
            Add(admin, leaver, noPrincipal, "gone" + _deviceId);

            var settings = _notify.GetNotifySettingDetail(_deviceId).Settings;

            Assert.Equal(new[] { NotifyStatus.Subscribed, NotifyStatus.Unsubscribed, NotifyStatus.Unknown, NotifyStatus.Unknown }, settings.Select(m => m.Status));
            Assert.Equal(new bool?[] { true, false, false, false }, settings.Select(m => m.IsAdmin));
        }

        [Fact]
        public void UpdateStoresSettingWithPrincipalIdFromAmp()
        {
            var user = User("upd");
            Add(user);

            // No principal id is passed; the stored setting is expected to get it from AMP.
            _notify.UpdateNotifySettings(_deviceId, new UserNotificationSetting { Email = user, ErrorEvent = NotifyScope.SequenceOwner_Admin });

            Assert.Equal(NotifyScope.SequenceOwner_Admin, _notify.GetNotifySettingDetail(_deviceId).Settings.Single().ErrorEvent);
            var stored = TestHost.Database.GetCollection<InstrumentNotifySettings>("notifySettings").Find(m => m.DeviceId == _deviceId).Single();
            Assert.Equal("p-" + user, stored.Settings.Single().PrincipalId);
        }

        [Fact]
        public void RemovedUserIsNoLongerNotified()
        {
            var stays = User("stays");
            var goes = User("goes");
            Add(stays, goes);

            _notify.RemoveNotifiedEmail(_deviceId, goes);

            Assert.Equal(stays, _notify.GetNotifySettingDetail(_deviceId).Settings.Single().Email);
        }

        [Theory]
        [InlineData(NotificationType.Error)]
        [InlineData(NotificationType.SequenceComplete)]
        [InlineData(NotificationType.ServiceBundleComplete)]
        [InlineData(NotificationType.ServiceBundleFailure)]
        public void OwnerScopedUserIsRecipientOnlyOfOwnEvents(NotificationType type)
        {
            var everyone = User("all");
            var owner = User("owner");
            Add(everyone, owner);
            // The owner is limited to sequence owners and admins for the tested notification type
            // only, and gets all recipients for the other three.
            _notify.UpdateNotifySettings(_deviceId, new UserNotificationSetting
            {
                Email = owner,
                PrincipalId = "p-" + owner,
                ErrorEvent = Scope(type == NotificationType.Error),
                SequenceCompleteEvent = Scope(type == NotificationType.SequenceComplete),
                ServiceBundleCompleteEvent = Scope(type == NotificationType.ServiceBundleComplete),
                ServiceBundleErrorEvent = Scope(type == NotificationType.ServiceBundleFailure)
            });

            // For another user's event only the everyone user is a recipient. For the owner's own
            // event both users are, in the order they were added.
            Assert.Equal(new[] { everyone }, _notify.GetEmailRecipientsForNotificationType(type, "other@lab.com", _deviceId));
            Assert.Equal(new[] { everyone, owner }, _notify.GetEmailRecipientsForNotificationType(type, owner, _deviceId));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TestEmailSucceedsOnlyForAmpUser(bool known)
        {
            // The unknown user is never registered in AMP, so the test mail is expected to fail,
            // set an error and send nothing.
            var user = known ? User("test") : "ghost" + _deviceId;
            TestHost.Resolve<IInstrumentRepository>().UpdateAlmanacState(_deviceId, true);
            var result = new BaseResult();

            _notify.SendTestEmail(new SendTestEmailNewSM { DeviceId = _deviceId, UserId = user }, result);

            Assert.Equal(known, result.IsSuccess);
            Assert.Equal(known, result.Error == null);
            Assert.Equal(known, NotificationOutbox.Sent().Any(m => m.PrincipalIds.Contains("p-" + user)));
        }

        private static NotifyScope Scope(bool ownerOnly)
        {
            return ownerOnly ? NotifyScope.SequenceOwner_Admin : NotifyScope.AllRecipients;
        }

        private void Add(params string[] users)
        {
            foreach (var user in users)
            {
                // false subscribes without a test mail, so outbox checks see only the mails each
                // test causes.
                _notify.AddNotifySettings(_deviceId, user, false);
            }
        }

        private string User(string name)
        {
            var user = name + _deviceId;
            AmpDirectory.AddUser(user, "p-" + user, name);
            return user;
        }
    }
}
