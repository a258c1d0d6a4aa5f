using System;
using System.Threading.Tasks;
using Brimerel.ICSCommon.ApiClient;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Util.Logging;
using Brimerel.ICSCommon.Util.Utility;

namespace Brimerel.ICSCommon.Logic.Startup
{
    /// <summary>
    /// checks that a connection exists to SPROX.
    /// </summary>
    public class SproxChecker
    {
        public static void WarnIfUnableToReachTfcSproxR(IServiceProvider serviceProvider)
        {
            // Dependencies are resolved here, before the task starts, and the task uses only these
            // references. GetService returns null for an unregistered type, and the cast then
            // passes the null through.
            var sdkFactory = (ITFCSDKFactory)serviceProvider.GetService(typeof(ITFCSDKFactory));
            var appLogger = (IAppLogger)serviceProvider.GetService(typeof(IAppLogger));
            var appSettingsDynamicManager = (IAppSettingsDynamicManager) serviceProvider.GetService(typeof(IAppSettingsDynamicManager));

            // invoke async so as to not delay the app startup. Outer method doesn't need to check for success.
            Task.Factory.StartNew(() => new SproxChecker().WarnIfUnableToReachTfcSproxR(sdkFactory, appLogger, appSettingsDynamicManager));
        }

        public void WarnIfUnableToReachTfcSproxR(ITFCSDKFactory sdkFactory, IAppLogger appLogger, IAppSettingsDynamicManager settingsManager) // non-static for testability
        {
            Dal.MongoDal.AppSettingsDynamic appSettingsDynamic = null;

            try
            {
                // GetSettings already throws when nothing is stored. The check below also catches
                // a missing ServiceBundle.
                appSettingsDynamic = settingsManager.GetSettings();
                if (appSettingsDynamic?.ServiceBundle == null) throw new Exception("unable to retrieve 'appSettings' collection in database");
                if (appSettingsDynamic.ServiceBundle.SystemAccountPrincipalId == null)  throw new Exception("unable to retrieve PrincipalId from appsettings.servicebundle");
               
                // test connectivity to tfc (note that the configured baseUri in appsettings may be bad (example: config added to internal git ignore, inadvertently comitted to localtests file, and other bad deployments)
                var result = sdkFactory.GetAMPClientSystem().GetUserDetailsAsync(appSettingsDynamic.ServiceBundle.SystemAccountPrincipalId).Result;
                // This line runs only after the user lookup succeeds. The blocking .Result call
                // holds a pool thread, not startup.
                appLogger.Info(null, $"STARTUP Verified connection to database and SPROX, and retrieved appsettings");
            }
            catch (Exception exc)
            {
                // .Result wraps failures in AggregateException, so the innermost message is the
                // one compared against the timeout text.
                var innerMost = exc.GetInnermostException();

                var msg = "Unable to connect to SPROX-R. Error: '" + innerMost?.Message + "'. ";
                // This is an exact string match, so a timeout worded differently goes to the else
                // branch. If settings never loaded, that branch names an empty account.
                if (innerMost?.Message == "The operation timed out")
                {
                    if (AppConfigValues.Instance.TfcEnvConfiguration == TfcEnvConfigurationType.LocalDev)
                    {
                        msg += "Note that SPROX-R for LOCALDEV is only available on the Brimerel Network! ";
                    }
                }
                else msg += "Failed to verify service bundle upload system TFC account: '" + appSettingsDynamic?.ServiceBundle?.SystemAccountUserName + "'.";

                // Failures are only logged, and startup continues either way.
                appLogger.Error(null, msg);
            }
        }
    }
}
