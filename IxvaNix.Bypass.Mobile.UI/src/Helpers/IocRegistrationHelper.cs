/*
 * Fills the FreshMvvm IoC container in groups: platform dependencies fetched from Xamarin.Forms
 * DependencyService, repositories, the app's services, background services and notification
 * services. Most entries map an interface to a class that the container builds on demand. Some
 * hand over an instance created here, and a few chain AsSingleton so that one object is shared by
 * every resolver. RegisterByodServices also resolves DrivingModeRouter during registration, so
 * anything that router's constructor needs must already be in the container when that method runs.
 */
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Implementation.Repositories;
using IxvaNix.Bypass.Mobile.Core.Implementation.Services;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Routing;
using IxvaNix.Bypass.Mobile.UI.ApplicationLifeCycle;
using IxvaNix.Bypass.Mobile.UI.Extensions;
using IxvaNix.Bypass.Mobile.UI.Routing;
using IxvaNix.Bypass.Mobile.UI.Services;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Helpers
{
    public static class IocRegistrationHelper
    {
        /// <summary>
        /// Each DependencyService.Get lookup happens when this method runs, so platform
        /// implementations must already be registered with DependencyService before it is called.
        /// The object found is then registered as that single instance.
        /// </summary>
        public static void RegisterPlatformLevelDependencies()
        {
            // This one goes into DependencyService rather than FreshIOC, so it is reached through
            // DependencyService.Get, not through the container.
            DependencyService.RegisterSingleton<IGeolocationUpdateService>(new GeolocationUpdateService());
            // Register with an instance argument takes the argument's compile-time type as its
            // key: here the type of CrossConnectivity.Current, and below the interface named in
            // each Get call.
            FreshIOC.Container.Register(Plugin.Connectivity.CrossConnectivity.Current);
            FreshIOC.Container.Register<IHttpClientFactoryService>(new HttpClientFactoryService());
            FreshIOC.Container.Register(DependencyService.Get<INavigation>());
            FreshIOC.Container.Register(DependencyService.Get<ISQLiteConnectionService>());
            FreshIOC.Container.Register(DependencyService.Get<INotificationScheduler>());
            FreshIOC.Container.Register(DependencyService.Get<IBusyIndicatorService>());
            FreshIOC.Container.Register(DependencyService.Get<IGeolocationBackgroundHelper>());
            FreshIOC.Container.Register(DependencyService.Get<IRemoteNotificationCoreService>());
            FreshIOC.Container.Register(DependencyService.Get<ICustomOsFeatures>());
            FreshIOC.Container.Register(DependencyService.Get<ILocalNotificationManager>());
            FreshIOC.Container.Register(DependencyService.Get<IDeviceInfoService>());
            FreshIOC.Container.Register(DependencyService.Get<IOpenCabTelematicsService>());
            FreshIOC.Container.Register(DependencyService.Get<ITelematicsSearchService>());
            FreshIOC.Container.Register(DependencyService.Get<INativeInteractionService>());
            FreshIOC.Container.Register(DependencyService.Get<IRemoteConfigurationService>());
            FreshIOC.Container.Register(DependencyService.Get<IUxCamService>());
            FreshIOC.Container.Register(DependencyService.Get<INotificationPermission>());
        }

        /// <summary>
        /// Repositories are mapped interface to class with no lifetime option, so each one is
        /// created according to the container's default.
        /// </summary>
        public static void RegisterRepositories()
        {
            FreshIOC.Container.Register<IAppSettingsRepository, AppSettingsRepository>();
            FreshIOC.Container.Register<IVehicleRepository, VehicleRepository>();
            FreshIOC.Container.Register<IDecisionRepository, DecisionRepository>();
            FreshIOC.Container.Register<IHeartBeatRepository, HeartBeatRepository>();
            FreshIOC.Container.Register<IBypassTransactionRepository, BypassTransactionRepository>();
            FreshIOC.Container.Register<ISessionRepository, SessionRepository>();
            FreshIOC.Container.Register<IAlertEventRepository, AlertEventRepository>();
            FreshIOC.Container.Register<IMinAppVersionRepository, MinAppVersionRepository>();
            FreshIOC.Container.Register<INtpRepository, NtpRepository>();
            FreshIOC.Container.Register<IAlertSettingsRepository, AlertSettingsRepository>();
            FreshIOC.Container.Register<IAlertRepository, AlertRepository>();
            FreshIOC.Container.Register<ITelemetryRepository, TelemetryRepository>();
            FreshIOC.Container.Register<ICodeValidationRepository, CodeValidationRepository>();
            FreshIOC.Container.Register<IPkceRepository, PkceRepository>();
            FreshIOC.Container.Register<ITspConfigurationRepository, TspConfigurationRepository>();
            FreshIOC.Container.Register<IEulaAckRepository, EulaAckRepository>();
            FreshIOC.Container.Register<ITelematicsRepository, TelematicsRepository>();
        }

        /// <summary>
        /// Services are mapped the same way. Those chaining AsSingleton, such as authentication,
        /// NTP, telemetry, heartbeat and driving-mode state, resolve to one shared instance.
        /// </summary>
        public static void RegisterByodServices()
        {
            FreshIOC.Container.Register<IAppSettingsService, AppSettingsService>();
            FreshIOC.Container.Register<ICacheService, CacheService>();
            FreshIOC.Container.Register<IAuthenticationService, AuthenticationService>().AsSingleton();
            FreshIOC.Container.Register<IAppVersionService, AppVersionService>();
            FreshIOC.Container.Register<IFileObjectPersistenceService, FileObjectPersistenceService>();
            FreshIOC.Container.Register<IAuthenticationServiceAgent, AuthenticationServiceAgent>();
            FreshIOC.Container.Register<IValidationService, ValidationService>();
            // The User validator is keyed by FluentValidation's closed generic IValidator<User>,
            // so it is found by that type rather than by an app interface.
            FreshIOC.Container.Register<FluentValidation.IValidator<User>, IxvaNix.Bypass.Mobile.Core.Validators.UserValidator>();
            FreshIOC.Container.Register<IAppLifeCycleService, AppLifecycleService>();
            FreshIOC.Container.Register<IVehicleService, VehicleService>();
            FreshIOC.Container.Register<IDecisionService, DecisionService>();
            FreshIOC.Container.Register<ICoreServices, CoreServices>();
            FreshIOC.Container.Register<IGeolocatorService, GeolocatorService>();
            // Each offline sync manager is created once here with a fixed base address, a flag and
            // a query name. Each generic argument gets its own registration, so SiteSync and
            // AlertTypeSync resolve to different managers.
            FreshIOC.Container.Register<IOfflineSyncManager<SiteSync>>(new OfflineSyncManager<SiteSync>("https://sites-api.example/", false, "SiteQuery"));
            FreshIOC.Container.Register<IOfflineSyncManager<AlertTypeSync>>(new OfflineSyncManager<AlertTypeSync>("https://alerts-api.example/", false, "AlertTypeQuery"));
            FreshIOC.Container.Register<INighttimeModeService, NighttimeModeService>();
            FreshIOC.Container.Register<IPermissionsUIService, PermissionsUIService>().AsSingleton();
            FreshIOC.Container.Register<IDeviceService, DeviceService>();
            FreshIOC.Container.Register<IAlertSettingsService, AlertSettingsService>();
            FreshIOC.Container.Register<IAlertService, AlertService>();
            FreshIOC.Container.Register<INtpService, NtpService>().AsSingleton();
            FreshIOC.Container.Register<ITelemetryService, TelemetryService>().AsSingleton();
            FreshIOC.Container.Register<IHeartBeatService, HeartBeatService>().AsSingleton();
            FreshIOC.Container.Register<ICodeValidationService, CodeValidationService>();
            FreshIOC.Container.Register<ITelematicsService, TelematicsService>();
            FreshIOC.Container.Register<IPermissionsService, PermissionsService>();
            FreshIOC.Container.Register<IVehicleAuthenticationService, VehicleAuthenticationService>();
            FreshIOC.Container.Register<IEULAAckUIService, EULAAckUIService>();
            FreshIOC.Container.Register<ITSPIntegrationService, TSPIntegrationService>().AsSingleton();
            FreshIOC.Container.Register<IFullScreenNotificationOrchestratorService, FullScreenNotificationOrchestrator>().AsSingleton();
            FreshIOC.Container.Register<IDrivingModeStateService, DrivingModeStateService>().AsSingleton();
            // Resolving the concrete router builds it from the registrations above, so these lines
            // must stay after whatever its constructor needs. Moving them earlier can make the
            // resolve fail.
            var drivingModeRouter = FreshIOC.Container.Resolve<DrivingModeRouter>();
            // The same object is registered under both the interface and the concrete type, so
            // code asking for either one gets this router.
            FreshIOC.Container.Register<IDrivingModeRouter>(drivingModeRouter);
            FreshIOC.Container.Register<DrivingModeRouter>(drivingModeRouter);
            FreshIOC.Container.Register<ITelematicsIntegrationRouter, TelematicsIntegrationRouter>();
        }

        /// <summary>
        /// Background services are registered under their own concrete types, and those chaining
        /// AsSingleton give every resolver the same instance.
        /// </summary>
        public static void RegisterBackgroundServices()
        {
            FreshIOC.Container.Register<IReliableMessageService, ReliableMessageService>();
            FreshIOC.Container.Register<ISiteListenerService, SiteListenerService>().AsSingleton();
            FreshIOC.Container.Register<IAlertsListenerService, AlertsListenerService>();
            FreshIOC.Container.Register<NtpTimeSyncBackgroundService, NtpTimeSyncBackgroundService>().AsSingleton();
            FreshIOC.Container.Register<AuthenticationBackgroundService, AuthenticationBackgroundService>().AsSingleton();
            FreshIOC.Container.Register<SiteDataSyncBackgroundService, SiteDataSyncBackgroundService>().AsSingleton();
            FreshIOC.Container.Register<NighttimeModeBackgroundService, NighttimeModeBackgroundService>().AsSingleton();
        }

        /// <summary>
        /// Registers the remote notification and multiple-device services with no lifetime option.
        /// </summary>
        public static void RegisterNotificationImplementation()
        {
            FreshIOC.Container.Register<IRemoteNotificationService, RemoteNotificationService>();
            FreshIOC.Container.Register<IMultipleDeviceService, MultipleDeviceService>();
        }
    }
}
