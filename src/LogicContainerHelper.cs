/*
 * Registers data-access classes, platform SDK clients, loggers and repositories with an Autofac
 * container builder, so each interface resolves to one concrete type. Registrations marked
 * SingleInstance share one object for the container's lifetime, and the rest use Autofac's default
 * of a new instance per resolve. For the TFC SDK factory, the data manager client and the device
 * connect client, the base URI depends on the configured environment. LocalDev uses the corporate
 * SproxR URL, and any other value uses the standard SproxR URL. Register must run before the
 * container is built, because later resolves rely on these mappings.
 */
using Autofac;
using Brimerel.ICSCommon.Dal.MongoDal;
using Brimerel.ICSCommon.Dal.MongoDal.SchemaUpgrade;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Logic.Util;
using Brimerel.ICSCommon.Util.Logging;
using Brimerel.ICSCommon.Util.Utility;
using Brimerel.PlatformServicesSDK.DataManagerApi;
using Brimerel.PlatformServicesSDK.DeviceConnectApi;
using Brimerel.PlatformServicesSDK.IconApi;
using Brimerel.PlatformServicesSDK.Model.Logging;

namespace Brimerel.ICSCommon.Logic.Startup
{
    /// <summary>
    /// Container Helper to dependency inject on start up
    /// </summary>
    public static class LogicContainerHelper
    {
        /// <summary>
        /// container Registration
        /// </summary>
        /// <param name="builder"></param>
        public static void Register(ContainerBuilder builder)
        {
            #region Dal
            // SingleInstance makes the container create this DAL once and hand the same object to
            // every consumer, including the AppSettingsDynamicManager singleton registered below.
            builder.RegisterType<AppSettingsDynamicDal>().As<IAppSettingsDynamicDal>().SingleInstance();
            builder.RegisterType<InstrumentEventsDal>().As<IInstrumentEventsDal>().SingleInstance();
            builder.RegisterType<InstrumentInfoDal>().As<IInstrumentInfoDal>().SingleInstance();
            builder.RegisterType<JobLogDal>().As<IJobLogDal>().SingleInstance();
            // Registrations without SingleInstance, like this one and several that follow, fall
            // back to Autofac's per-dependency default, so each resolve gets a fresh object.
            builder.RegisterType<NotifySettingsDal>().As<INotifySettingsDal>();
            builder.RegisterType<RealtimeChroDal>().As<IRealtimeChroDal>().SingleInstance();
            builder.RegisterType<InstCommandDal>().As<IInstCommandDal>();
            builder.RegisterType<AutoIncDal>().As<IAutoIncDal>();
            builder.RegisterType<AppAdminSecurityDal>().As<IAppAdminSecurityDal>();
            builder.RegisterType<InstSecurityAdaptDal>().As<IInstSecurityAdaptDal>();
            builder.RegisterType<AppStartupDal>().As<IAppStartupDal>();
            builder.RegisterType<DBMigrationDal>().As<IDBMigrationDal>();
            builder.RegisterType<InstSettingsDal>().As<IInstSettingsDal>();
            builder.RegisterType<DcMigrationHistoryDal>().As<IDcMigrationHistoryDal>();
            builder.RegisterType<ReportDal>().As<IReportDal>();

            #endregion

            #region Repository

            // The environment check selects which configured SproxR address the factory receives
            // as its baseUri constructor argument; the serviceId is the same in both branches.
            if (AppConfigValues.Instance.TfcEnvConfiguration == TfcEnvConfigurationType.LocalDev)
            {
                builder.RegisterType<TFCSDKFactory>().As<ITFCSDKFactory>()
                    .WithParameter("baseUri", AppConfigValues.Instance.SproxRUrlCorporate)
                    .WithParameter("serviceId", AppConfigValues.Instance.SproxServiceId).SingleInstance();
            }
            else
            {
                builder.RegisterType<TFCSDKFactory>().As<ITFCSDKFactory>()
                    .WithParameter("baseUri", AppConfigValues.Instance.SproxRUrl)
                    .WithParameter("serviceId", AppConfigValues.Instance.SproxServiceId).SingleInstance();
            }

            // Both loggers are shared singletons, so every component that resolves IAppLogger or
            // ISimplePlatformLogger writes through the same instance.
            builder.RegisterType<SimplePlatformLogger>().As<ISimplePlatformLogger>().SingleInstance();
            builder.RegisterType<AppLogger>().As<IAppLogger>().SingleInstance();
            if (AppConfigValues.Instance.TfcEnvConfiguration == TfcEnvConfigurationType.LocalDev)
            {
                // Unlike the other SDK clients, DMClient is registered without SingleInstance, so
                // each resolve builds a new client with the selected baseUri.
                builder.RegisterType<DMClient>().As<IDMClient>()
                    .WithParameter("baseUri", AppConfigValues.Instance.SproxRUrlCorporate)
                    .WithParameter("serviceId", AppConfigValues.Instance.SproxServiceId);
            }
            else
            {
                builder.RegisterType<DMClient>().As<IDMClient>()
                    .WithParameter("baseUri", AppConfigValues.Instance.SproxRUrl)
                    .WithParameter("serviceId", AppConfigValues.Instance.SproxServiceId);
            }

            // The two Icon clients are not switched by environment and always receive SproxRUrl,
            // even under LocalDev.
            builder.RegisterType<IconSystemClient>().As<IIconSystemClient>()
                .WithParameter("baseUri", AppConfigValues.Instance.SproxRUrl)
                .WithParameter("serviceId", AppConfigValues.Instance.SproxServiceId).SingleInstance();

            builder.RegisterType<IconUserClient>().As<IIconUserClient>()
                .WithParameter("baseUri", AppConfigValues.Instance.SproxRUrl)
                .WithParameter("serviceId", AppConfigValues.Instance.SproxServiceId).SingleInstance();

            if (AppConfigValues.Instance.TfcEnvConfiguration == TfcEnvConfigurationType.LocalDev)
            {
                builder.RegisterType<DeviceConnectClient>().As<IDeviceConnectClient>()
                    .WithParameter("baseUri", AppConfigValues.Instance.SproxRUrlCorporate)
                    .WithParameter("serviceId", AppConfigValues.Instance.SproxServiceId).SingleInstance();
            }
            else
            {
                builder.RegisterType<DeviceConnectClient>().As<IDeviceConnectClient>()
                    .WithParameter("baseUri", AppConfigValues.Instance.SproxRUrl)
                    .WithParameter("serviceId", AppConfigValues.Instance.SproxServiceId).SingleInstance();
            }

            // As a singleton, its cached settings object, once loaded successfully, is served to
            // every caller for the rest of the container's lifetime.
            builder.RegisterType<AppSettingsDynamicManager>().As<IAppSettingsDynamicManager>().SingleInstance();
            // Repositories and helpers from here on are per-dependency; a singleton that takes one
            // of them in its constructor keeps the instance it first received.
            builder.RegisterType<IconDashboardRepository>().As<IIconDashboardRepository>();
            builder.RegisterType<JobLogger>().As<IJobLogger>();
            builder.RegisterType<InstSecurityIconRepository>().As<IInstSecurityIconRepository>();
            builder.RegisterType<InstSecurityAdaptRepository>().As<IInstSecurityAdaptRepository>();
            builder.RegisterType<InstrumentRepository>().As<IInstrumentRepository>();
            builder.RegisterType<EmailHelper>().As<IEmailHelper>();
            builder.RegisterType<InstrumentEventsRepository>().As<IInstrumentEventsRepository>();
            builder.RegisterType<NotifyRepository>().As<INotifyRepository>();
            builder.RegisterType<InstrumentCommandRepository>().As<IInstrumentCommandRepository>();
            builder.RegisterType<TimeZoneUtilitiy>().As<ITimeZoneUtilitiy>();
            builder.RegisterType<ReportRepository>().As<IReportRepository>();
            builder.RegisterType<RemoteCommandService>().As<IRemoteCommandService>();

            #endregion
        }
    }
}
