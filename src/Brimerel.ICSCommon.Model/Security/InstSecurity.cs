/*
 * Models an instrument's users and roles in several shapes. InstSecurityAdapt is the stored form
 * with the master token, InstSecurityAdaptSM drops the token, and InstSecuritySvcModel is a second
 * user list, wrapped with a success flag and error text in InstSecurityIconSM. All of them are
 * data only.
 */
using System.Collections.Generic;

namespace Brimerel.ICSCommon.Model.Security
{
    public enum InstIconUserRole
    {
        /// <summary>
        /// UNKNOWN is 0, the role of any user whose role was never set; the names mix upper and
        /// Pascal case, and name-based serialization writes them as they stand.
        /// </summary>
        UNKNOWN,
        USER,
        INSTRUMENT_ADMIN,
        Administrator
    }

    public class InstUserAdapt
    {
        public string PrincipalId { get; set; }
        public string UserName { get; set; }
        public InstIconUserRole UserRole { get; set; }
    }

    /// <summary>
    /// The users of an instrument as stored by the cloud service.
    /// </summary>
    public class InstSecurityAdapt
    {
        public string DeviceId { get; set; }
        public string MasterToken { get; set; }
        public List<InstUserAdapt> Users { get; set; }
    }

    public class InstSecurityAdaptSM
    {
        public string DeviceId { get; set; }
        public List<InstUserAdapt> Users { get; set; }
    }

    public class AddInstSecurityOnRegister
    {
        public string MasterToken { get; set; }
        public string RegisteringUserPrincipalId { get; set; }
        public string RegisteringUserName { get; set; }
    }

    public class InstSecurityIconSM
    {
        public string ApiError { get; set; }
        public bool IsApiSuccess { get; set; }
        public InstSecuritySvcModel InstSecurity { get; set; }
    }

    /// <summary>
    /// The users of an instrument as ICON knows them.
    /// </summary>
    public class InstSecuritySvcModel
    {
        public string DeviceId { get; set; }
        public List<InstIconUser> Users { get; set; }
    }

    /// <summary>
    /// Has the same fields as InstUserAdapt in another order; the types are not interchangeable, so
    /// moving users between them copies each member.
    /// </summary>
    public class InstIconUser
    {
        public string UserName { get; set; }
        public string PrincipalId { get; set; }
        public InstIconUserRole UserRole { get; set; }
    }
}
