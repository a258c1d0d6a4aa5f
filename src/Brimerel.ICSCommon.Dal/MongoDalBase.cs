using System.Runtime.CompilerServices;
using Brimerel.ICSCommon.Util.Utility;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Driver;

namespace Brimerel.ICSCommon.Dal.MongoDal
{
    /// <summary>
    /// Opens the database named in the settings; each DAL keeps one collection of it.
    /// </summary>
    public abstract class MongoDalBase<T>
    {
        protected MongoDalBase(string collectionName)
        {
            var client = new MongoClient(AppConfigValues.Instance.MongoConnectionString);
            Collection = client.GetDatabase(AppConfigValues.Instance.MongoDatabaseName).GetCollection<T>(collectionName);
        }

        protected IMongoCollection<T> Collection { get; }

        protected static readonly UpdateOptions Upsert = new UpdateOptions { IsUpsert = true };
    }

    internal static class MongoConventions
    {
        /// <summary>
        /// Registers the conventions once, when the assembly loads, before any class map is built.
        /// </summary>
        [ModuleInitializer]
        internal static void Register()
        {
            ConventionRegistry.Register("IgnoreExtraElements", new ConventionPack { new IgnoreExtraElementsConvention(true) }, t => true);
        }
    }
}
