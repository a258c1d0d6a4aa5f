using System;
using System.Threading;
using Autofac;
using Brimerel.ICSCommon.Logic.Startup;
using Brimerel.ICSCommon.Util.Utility;
using MongoDB.Driver;
using MongoStandIn;

namespace Brimerel.ICSCommon.Logic.Tests
{
    /// <summary>
    /// The host's part for the tests: the MongoDB stand-in on a free port, the settings pointed at it,
    /// and the container that LogicContainerHelper builds. Tests use device ids of their own.
    /// </summary>
    public static class TestHost
    {
        /// <summary>
        /// Built once on first use and shared by every test class. Lazy's default mode keeps
        /// parallel first calls from starting two servers.
        /// </summary>
        private static readonly Lazy<IContainer> _container = new Lazy<IContainer>(Build);
        /// <summary>
        /// Interlocked keeps ids unique across parallel tests. The first id is "1001", and all are
        /// numeric, so int.Parse on them works.
        /// </summary>
        private static int _nextDeviceId = 1000;

        public static IContainer Container
        {
            get { return _container.Value; }
        }

        public static T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        public static IMongoDatabase Database
        {
            get
            {
                // Forces Build, which sets the connection string, before the configuration is read
                // below.
                var _ = Container;
                return new MongoClient(AppConfigValues.Instance.MongoConnectionString).GetDatabase(AppConfigValues.Instance.MongoDatabaseName);
            }
        }

        public static string NewDeviceId()
        {
            return Interlocked.Increment(ref _nextDeviceId).ToString();
        }

        /// <summary>
        /// Polls for the effect of background work.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                if (condition())
                {
                    return true;
                }

                Thread.Sleep(20);
            }

            // One last check after the deadline, so a condition met during the final sleep still
            // counts.
            return condition();
        }

        private static IContainer Build()
        {
            // Port 0 lets the server pick a free port, which is then read back from server.Port.
            var server = MongoStandInServer.Start(0);
            // Set before the container is built, so everything reading the configuration
            // afterwards gets this server's address.
            AppConfigValues.Instance.MongoConnectionString = $"mongodb://127.0.0.1:{server.Port}";
            var builder = new ContainerBuilder();
            LogicContainerHelper.Register(builder);
            return builder.Build();
        }
    }
}
