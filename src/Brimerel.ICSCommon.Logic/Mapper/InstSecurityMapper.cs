/*
 * Turns a registration request into the security record for a device, seeding its user list with
 * the registering user as its only entry.
 */
using System.Collections.Generic;
using Brimerel.ICSCommon.Model.Security;

namespace Brimerel.ICSCommon.Logic.Mapper
{
    public static class InstSecurityMapper
    {
        public static InstSecurityAdapt ToInstSecurity(this AddInstSecurityOnRegister data, string deviceId)
        {
            var dto = new InstSecurityAdapt
            {
                DeviceId = deviceId,
                MasterToken = data.MasterToken,
                Users = new List<InstUserAdapt>()
                {
                    new InstUserAdapt()
                    {
                        // The registering user is given the Administrator role, so a newly
                        // registered device starts with exactly one administrator.
                        PrincipalId = data.RegisteringUserPrincipalId,
                        UserName = data.RegisteringUserName,
                        UserRole = InstIconUserRole.Administrator
                    }
                }
            };
            return dto;
        }
    }
}
