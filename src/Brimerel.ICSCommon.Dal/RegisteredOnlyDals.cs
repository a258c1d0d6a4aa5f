/*
 * Six empty interface-and-class pairs with no members, so an object resolved through any of them
 * has nothing to call.
 */
namespace Brimerel.ICSCommon.Dal.MongoDal
{
    // Registered at start-up; the logic layer calls none of their members.
    public interface IAutoIncDal
    {
    }

    public class AutoIncDal : IAutoIncDal
    {
    }

    public interface IAppAdminSecurityDal
    {
    }

    public class AppAdminSecurityDal : IAppAdminSecurityDal
    {
    }

    public interface IAppStartupDal
    {
    }

    public class AppStartupDal : IAppStartupDal
    {
    }

    public interface IInstSettingsDal
    {
    }

    public class InstSettingsDal : IInstSettingsDal
    {
    }

    public interface IDcMigrationHistoryDal
    {
    }

    public class DcMigrationHistoryDal : IDcMigrationHistoryDal
    {
    }
}

namespace Brimerel.ICSCommon.Dal.MongoDal.SchemaUpgrade
{
    /// <summary>
    /// This pair alone sits in the SchemaUpgrade namespace.
    /// </summary>
    public interface IDBMigrationDal
    {
    }

    public class DBMigrationDal : IDBMigrationDal
    {
    }
}
