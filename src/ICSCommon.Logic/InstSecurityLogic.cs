/*
 * Builds the list of users who may use an instrument from three sources: the registering user
 * stored with the instrument, that user's account details from the AMP system client, and the
 * per-instrument user list from the Icon user service. Each listed user is then looked up again in
 * AMP for a principal id, and Icon role strings are mapped to an enum. Failures are reported
 * inside the returned model rather than thrown. A separate method returns the raw security
 * document stored in MongoDB.
 */
using System;
using System.Collections.Generic;
using TFC.SDK.AMP;
using TFC.SDK.AMP.Model;
using Brimerel.ICSCommon.Dal.MongoDal;
using Brimerel.ICSCommon.Logic.Mapper;
using Brimerel.ICSCommon.Model.Security;
using Brimerel.PlatformServicesSDK.IconApi;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public class InstSecurityIconRepository : IInstSecurityIconRepository
    {
        private readonly IIconUserClient _iconUserClient;
        private readonly IInstrumentInfoDal _instrumentInfoDal;
        private readonly ITFCSDKFactory _tfcSdkClient;
        private readonly IInstSecurityAdaptDal _instSecurityAdaptDal;

        public InstSecurityIconRepository(IIconUserClient iconUserClient, IInstrumentInfoDal instrumentInfoDal, ITFCSDKFactory tfcSdkClient, IInstSecurityAdaptDal instSecurityAdaptDal)
        {
            _iconUserClient = iconUserClient;
            _instrumentInfoDal = instrumentInfoDal;
            _tfcSdkClient = tfcSdkClient;
            _instSecurityAdaptDal = instSecurityAdaptDal;
        }

        public InstSecurityIconSM GetInstSecurityFromIconByDeviceId(string deviceId)
        {
            var ret = new InstSecurityIconSM();
            // One AMP client serves both the registering-user lookup and every per-user lookup
            // below.
            var ampClient = _tfcSdkClient.GetAMPClientSystem();

            try
            {               
                var userName = _instrumentInfoDal.GetRegisteringUserId(deviceId);

                // With no registering user the caller gets null rather than a model, so callers
                // must handle null as well as ApiError.
                if (userName == null)
                {
                    return null;
                }
                
                var userInfoRequest = new UserInfoRequest
                {
                    Username = userName
                };

                // Reading .Result blocks until the call finishes, and a failed task throws there;
                // the catch below turns that into an error result.
                var userInfoResponseTask = ampClient.GetUserDetailsV3SystemApiAsync(userInfoRequest);

                // Only an explicit Active == false stops here; a null Active is treated like an
                // active account.
                if (userInfoResponseTask.Result.Active.HasValue && !userInfoResponseTask.Result.Active.Value) 
                {
                    ret.ApiError = $"Error while getting user principalid: ";
                    return ret;
                }

                var principalId = userInfoResponseTask.Result.PrincipalId;
                // A non-numeric device id makes Int32.Parse throw, which ends in the catch block
                // with the exception text as ApiError.
                var instrumentId = Int32.Parse(deviceId);
                var serviceCall = _iconUserClient.GetUserListForAnInstrument(userName, instrumentId, principalId);
                ret.IsApiSuccess = serviceCall.IsSuccess;
                if (!serviceCall.IsSuccess)
                {
                    ret.ApiError = serviceCall.Error;
                    return ret;
                }

                ret.InstSecurity = new InstSecuritySvcModel
                {
                    DeviceId = deviceId,
                    Users = new List<InstIconUser>()
                };
                    // Each user costs one more blocking AMP call, made one after another, so the
                    // time grows with the size of the list.
                    foreach (var user in serviceCall.Result)
                    {
                        var userRequest = new UserInfoRequest
                        {
                            Username = user.username
                        };

                        var userTask = ampClient.GetUserDetailsV3SystemApiAsync(userRequest);

                        ret.InstSecurity.Users.Add(new InstIconUser
                        {
                            UserName = user.username,
                            UserRole = ConvertIconRoleToEnum(user.userRole),
                            PrincipalId = userTask.Result.PrincipalId
                        });
                    }
            }
            catch (Exception ex)
            {
                ret.IsApiSuccess = false;
                // The exception's full text is appended to any message already set; a null
                // ApiError interpolates as empty.
                ret.ApiError = $"{ret.ApiError}{ex}";
                return ret;
            }

            return ret;
        }

        public InstSecurityAdapt GetInstSecurityFromMongoDbByDeviceId(string deviceId)
        {
            return _instSecurityAdaptDal.GetByDeviceId(deviceId);
        }

        private InstIconUserRole ConvertIconRoleToEnum(string platformInstrumentUserRole)
        {
            // Upper-casing makes the match case-insensitive, e.g. "admin" gives INSTRUMENT_ADMIN
            // and "Viewer" gives UNKNOWN; a null role throws, which the caller's catch reports.
            platformInstrumentUserRole = platformInstrumentUserRole.ToUpper();
            switch (platformInstrumentUserRole)
            {
                case "ADMIN":
                    return InstIconUserRole.INSTRUMENT_ADMIN;
                case "USER":
                    return InstIconUserRole.USER;
                default:
                    return InstIconUserRole.UNKNOWN;
            }
        }
    }
}
