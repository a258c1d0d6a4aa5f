/*
 * Tests instrument security: reading a device's users and roles from ICON with principal ids from
 * AMP, the API errors reported when that lookup fails, security stored at registration and read
 * back as permissions, the unlink-request mapping and the TFC SDK user lookups. Register writes an
 * instrumentInfo document whose UserId names the user on whose behalf the ICON lookup runs.
 */
using System;
using System.Linq;
using Brimerel.ICSCommon.Logic.Mapper;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Model.Security;
using Brimerel.PlatformServicesSDK.IconApi;
using TFC.SDK.AMP;
using Xunit;

namespace Brimerel.ICSCommon.Logic.Tests
{
    public class SecurityTests
    {
        private readonly IInstSecurityIconRepository _icon = TestHost.Resolve<IInstSecurityIconRepository>();

        private static void Register(string deviceId, string userName)
        {
            TestHost.Database.GetCollection<InstrumentInfo>("instrumentInfo").InsertOne(new InstrumentInfo { DeviceId = deviceId, UserId = userName });
        }

        [Fact]
        public void GetInstSecurityFromIconByDeviceId_GivesTheIconUsersWithRolesAndPrincipalIds()
        {
            var deviceId = TestHost.NewDeviceId();
            var id = int.Parse(deviceId);
            IconDirectory.AddInstrument(id, "MASS_SPEC", "Orbitrap");
            // The three roles are expected back as INSTRUMENT_ADMIN, USER and UNKNOWN. The
            // lower-case "user" is still recognised, while OWNER is not.
            foreach (var role in new[] { "ADMIN", "user", "OWNER" })
            {
                AmpDirectory.AddUser(role + deviceId + "@lab.com", "p-" + role + deviceId, role);
                IconDirectory.AddUser(id, role + deviceId + "@lab.com", role);
            }

            Register(deviceId, "ADMIN" + deviceId + "@lab.com");

            var result = _icon.GetInstSecurityFromIconByDeviceId(deviceId);

            Assert.True(result.IsApiSuccess);
            Assert.Equal(new[] { InstIconUserRole.INSTRUMENT_ADMIN, InstIconUserRole.USER, InstIconUserRole.UNKNOWN }, result.InstSecurity.Users.Select(m => m.UserRole));
            Assert.Equal("p-user" + deviceId, result.InstSecurity.Users[1].PrincipalId);
            // A device with no ICON entry gives null rather than a failed result.
            Assert.Null(_icon.GetInstSecurityFromIconByDeviceId(TestHost.NewDeviceId()));
        }

        [Theory]
        [InlineData(true, false, true, "Error while getting user principalid")]
        [InlineData(false, true, true, "AMP user not found")]
        [InlineData(true, true, false, "not found in ICON")]
        public void GetInstSecurityFromIconByDeviceId_ReportsTheApiError(bool inAmp, bool active, bool inIcon, string error)
        {
            var deviceId = TestHost.NewDeviceId();
            var admin = "admin" + deviceId + "@lab.com";
            if (inAmp)
            {
                AmpDirectory.AddUser(admin, "p-" + deviceId, "Ada Admin", active);
            }

            if (inIcon)
            {
                IconDirectory.AddInstrument(int.Parse(deviceId), "MASS_SPEC", "Orbitrap");
                IconDirectory.AddUser(int.Parse(deviceId), admin, "ADMIN");
            }

            Register(deviceId, admin);

            var result = _icon.GetInstSecurityFromIconByDeviceId(deviceId);

            Assert.False(result.IsApiSuccess);
            Assert.Null(result.InstSecurity);
            Assert.Contains(error, result.ApiError);
        }

        [Fact]
        public void InstSecurityMadeOnRegister_IsReadFromMongoAndAsPermissions()
        {
            var deviceId = TestHost.NewDeviceId();
            var register = new AddInstSecurityOnRegister { MasterToken = "token-" + deviceId, RegisteringUserName = "ann@lab.com", RegisteringUserPrincipalId = "p-ann" };
            // ToInstSecurity builds the stored document from the registration. The registering
            // user is expected to come back as its single Administrator.
            TestHost.Database.GetCollection<InstSecurityAdapt>("instSecurity").InsertOne(register.ToInstSecurity(deviceId));

            var stored = _icon.GetInstSecurityFromMongoDbByDeviceId(deviceId);
            var permissions = TestHost.Resolve<IInstSecurityAdaptRepository>().GetInstUserPermissions(deviceId);

            Assert.Equal("token-" + deviceId, stored.MasterToken);
            Assert.Equal(deviceId, permissions.DeviceId);
            var user = Assert.Single(permissions.Users);
            Assert.Equal("ann@lab.com", user.UserName);
            Assert.Equal("p-ann", user.PrincipalId);
            Assert.Equal(InstIconUserRole.Administrator, user.UserRole);
        }

        [Fact]
        public void ToIconUnlinkUserRequest_CarriesTokenRequesterAndUser()
        {
            var request = new UnlinkUserRequestSM { Requester = "ann@lab.com", UserToDeactivate = "bob@lab.com" }.ToIconUnlinkUserRequest("icon-token");

            Assert.Equal("icon-token", request.instrumentToken);
            Assert.Equal("ann@lab.com", request.requester);
            Assert.Equal("bob@lab.com", request.userToDeactivate);
        }

        [Fact]
        public void TfcSdkFactory_GivesTheUsersFullNameAndDetails()
        {
            var name = "carl" + TestHost.NewDeviceId() + "@lab.com";
            // The user is registered inactive so the test can check that Active is read from AMP.
            AmpDirectory.AddUser(name, "p-" + name, "Carl Chemist", false);
            var factory = TestHost.Resolve<ITFCSDKFactory>();

            var details = factory.GetUserDetails(name);

            Assert.Equal("Carl Chemist", factory.GetUserFullName(name));
            Assert.Equal("p-" + name, details.PrincipalId);
            Assert.False(details.Active);
        }

        [Fact]
        public void GetUserFullName_EmptyOrUnknownName_Throws()
        {
            var factory = TestHost.Resolve<ITFCSDKFactory>();

            // An empty name throws ArgumentException, while an unknown name surfaces as
            // AggregateException.
            Assert.Throws<ArgumentException>(() => factory.GetUserFullName(""));
            Assert.Throws<AggregateException>(() => factory.GetUserFullName("nobody" + TestHost.NewDeviceId() + "@lab.com"));
        }
    }
}
