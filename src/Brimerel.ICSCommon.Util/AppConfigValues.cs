/*
 * Reads the settings once, on first use of Instance, by deserializing appsettings.json from the
 * application base folder with Newtonsoft.Json, and every later caller shares that one object.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Brimerel.ICSCommon.Util.Utility
{
    public enum TfcEnvConfigurationType
    {
        LocalDev,
        Production
    }

    /// <summary>
    /// Settings read from appsettings.json in the application's folder.
    /// </summary>
    public class AppConfigValues
    {
        /// <summary>
        /// Lazy runs Load only once, even under concurrent first access; if Load throws, for
        /// instance on a missing file or bad JSON, every later access throws that exception again.
        /// </summary>
        private static readonly Lazy<AppConfigValues> _instance = new Lazy<AppConfigValues>(Load);

        public static AppConfigValues Instance
        {
            get { return _instance.Value; }
        }

        public TfcEnvConfigurationType TfcEnvConfiguration { get; set; }
        public string SproxRUrl { get; set; }
        public string SproxRUrlCorporate { get; set; }
        public string SproxServiceId { get; set; }
        public string BrimerelCloudRootUrl { get; set; }
        public string MongoConnectionString { get; set; }
        public string MongoDatabaseName { get; set; }

        private static AppConfigValues Load()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
            return JsonConvert.DeserializeObject<AppConfigValues>(File.ReadAllText(path));
        }
    }
}
