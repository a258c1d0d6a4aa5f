/*
 * Reads the single settings document of the appSettings collection; its service-bundle part gives
 * the system account's principal id and user name.
 */
using MongoDB.Driver;

namespace Brimerel.ICSCommon.Dal.MongoDal
{
    /// <summary>
    /// Settings kept in the database's 'appSettings' collection.
    /// </summary>
    public class AppSettingsDynamic
    {
        public ServiceBundleSettings ServiceBundle { get; set; }
    }

    public class ServiceBundleSettings
    {
        public string SystemAccountPrincipalId { get; set; }
        public string SystemAccountUserName { get; set; }
    }

    public interface IAppSettingsDynamicDal
    {
        AppSettingsDynamic Get();
    }

    public class AppSettingsDynamicDal : MongoDalBase<AppSettingsDynamic>, IAppSettingsDynamicDal
    {
        public AppSettingsDynamicDal() : base("appSettings")
        {
        }

        public AppSettingsDynamic Get()
        {
            // With an empty filter and Limit(1), this returns the first document the server
            // yields, or null when the collection is empty.
            return Collection.Find(FilterDefinition<AppSettingsDynamic>.Empty).Limit(1).FirstOrDefault();
        }
    }
}
