/*
 * Sets up the Xamarin.Forms application. The constructor logs page and modal events, applies the
 * saved log level, registers dependencies in the FreshMvvm container, shows a loading page inside
 * the main navigation container, and tags App Center with a per-install identifier. The lifecycle
 * overrides keep the static flags in step with foreground and background transitions and pass
 * those transitions to the app lifecycle service. OnStart attaches zipped logs to crash reports
 * and starts remote configuration and UX capture. Deep links are logged with their query
 * parameters and, when a TSP can be derived from the URI, handed on for integration.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using FreshMvvm;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using IxvaNix.Bypass.Mobile.Core;
using IxvaNix.Bypass.Mobile.Core.Generic;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.UI.Helpers;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Serilog;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.UI.Pages;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Interfaces.TelematicsServiceProviders;

namespace IxvaNix.Bypass.Mobile.UI
{
    public partial class App : Application
    {
        /// <summary>
        /// Resolved at the end of the constructor, because only then has SetupIOC registered its
        /// implementation.
        /// </summary>
        private readonly INativeInteractionService _nativeInteractionService;
        public static FreshNavigationContainer MainNavigationContainer { get; set; }
        public static FreshNavigationContainer LoginNavigationContainer { get; set; }

        /// <summary>
        /// Nullable on purpose: it stays null until a page first appears or the app sleeps, and
        /// OnAppLinkRequestReceived treats null as being in the background.
        /// </summary>
        public static bool? IsAppInBackground { get; set; }
        /// <summary>
        /// Cleared on every OnSleep.
        /// </summary>
        public static bool IsPushNotificationSent { get; set; }

        public static int ScreenWidth { get; set; }
        public static int ScreenHeight { get; set; }

        /// <summary>
        /// Comes from the constructor argument; the parameterless constructor passes false.
        /// </summary>
        public static bool IsAutoLaunch { get; set; }

        /// <summary>
        /// Set by a deep link that resolves to a TSP while the app is in the background, and
        /// cleared again in OnSleep.
        /// </summary>
        public static bool IsLaunchedByTSP { get; set; }

        public App() : this(false)
        {
        }

        public App(bool autoLaunch)
        {
            Log.Information("Xamarin Lifecycle Event: {Event}", "App Constructor");

            // Each appearing page marks the app as being in the foreground, which is how
            // IsAppInBackground first leaves null. Here e is the page itself, so its type name
            // identifies the page.
            PageAppearing += async (sender, e) =>
            {
                Log.ForContext(e.GetType()).Information("Page Appearing {PageName}", e.GetType().Name);
                IsAppInBackground = false;
            };

            PageDisappearing += async (sender, e) =>
            {
                Log.ForContext(e.GetType()).Debug("Page Disappearing");
            };

            ModalPushed += async (sender, e) =>
            {
                Log.ForContext(e.GetType()).Information("Modal Pushed {ModalName}", e.GetType().Name);
            };

            ModalPopped += async (sender, e) =>
            {
                Log.ForContext(e.GetType()).Debug("Modal Popped");
            };

            LoggingHelper.UseSavedLogLevel(this);

            Timer.Init();

            IsAutoLaunch = autoLaunch;

            // The order matters: XAML resources load first, services are registered next, and
            // Initialize then resolves services and page models from the container.
            InitializeComponent();
            SetupIOC();
            Initialize();

            try
            {
                // The identifier is generated once, when the stored value is missing, empty or
                // whitespace, and is reused on later launches. A failure here is logged and does
                // not stop construction.
                var installationId = Preferences.Get("InstallationId", string.Empty);
                if (string.IsNullOrWhiteSpace(installationId))
                {
                    installationId = Guid.NewGuid().ToString();
                    Preferences.Set("InstallationId", installationId);
                }

                AppCenter.SetUserId(installationId);
            }
            catch (Exception e)
            {
                Log.Error(e, "An error occurred");
            }

            _nativeInteractionService = FreshIOC.Container.Resolve<INativeInteractionService>();
        }

        protected override void OnStart()
        {
            Log.Information("Xamarin Lifecycle Event: {Event}", "OnStart");

            // App Center calls this when it sends a crash report. The log files are zipped into
            // memory and the bytes are copied out with ToArray before the stream is disposed.
            Crashes.GetErrorAttachments = (report) =>
            {
                Log.Information("Sending crash logs to app center");

                var stream = new MemoryStream();
                try
                {
                    LoggingHelper.GetLogFileZip(in stream);
                    var attachmentContent = stream.ToArray();

                    return LoggingHelper.GetErrorLogAttachments(attachmentContent);
                }
                finally
                {
                    stream?.Dispose();
                }
            };

            var remoteConfigSvc = FreshIOC.Container.Resolve<IRemoteConfigurationService>();
            // OnStart does not wait for remote configuration, so code running right after start
            // may see settings that are not yet loaded.
            AsyncHelper.FireAndForget(async () => await remoteConfigSvc.Initialize());

            var uxCamService = FreshIOC.Container.Resolve<IUxCamService>();
            uxCamService.StartCamService();
        }

        protected override void OnSleep()
        {
            Log.Information("Xamarin Lifecycle Event: {Event}", "OnSleep");

            // Reset on sleep so that a later resume starts with no notification sent, the app
            // marked as in the background, and no TSP launch recorded.
            IsPushNotificationSent = false;

            IsAppInBackground = true;

            IsLaunchedByTSP = false;

            var appLifeCycleService = FreshIOC.Container.Resolve<IAppLifeCycleService>();
            appLifeCycleService.OnBackground();
        }

        protected override void OnResume()
        {
            Log.Information("Xamarin Lifecycle Event: {Event}", "OnResume");

            var appLifeCycleService = FreshIOC.Container.Resolve<IAppLifeCycleService>();
            appLifeCycleService.OnForeground();
        }

        private void SetupIOC()
        {
            // Platform-level dependencies are registered first, ahead of the repositories and
            // services.
            IocRegistrationHelper.RegisterPlatformLevelDependencies();
            IocRegistrationHelper.RegisterRepositories();
            IocRegistrationHelper.RegisterByodServices();
            IocRegistrationHelper.RegisterBackgroundServices();
            IocRegistrationHelper.RegisterNotificationImplementation();
        }

        private void Initialize()
        {
            try
            {
                // Reliable messages first: the loading page starts the app lifecycle, whose start
                // loads the queue of failed messages and begins their retries.
                FreshIOC.Container.Resolve<IReliableMessageService>();

                // The loading page is the first root. The login container is cleared so that no
                // stale login stack survives a re-initialisation.
                MainNavigationContainer = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<LoadingPageModel>(), "LoadingNavigation");
                LoginNavigationContainer = null;
                
                MainPage = MainNavigationContainer;

                // Init Telemetry
                FreshIOC.Container.Resolve<ITelemetryService>();
            }
            catch (Exception e)
            {
                // If any step fails it is only logged, so MainPage may be left unset.
                Log.Error(e, "Error initializing app");
            }
        }

        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            // Captured before any await. Null counts as background, so a cold launch through a
            // link, with no page shown yet, is treated as a background launch.
            var appIsInBackground = IsAppInBackground ?? true;
            try
            {
                // Logging runs inside its own try, so a malformed URI cannot stop the link from
                // being handled.
                var loggerContext = Log.ForContext("Short url", uri?.GetLeftPart(System.UriPartial.Path), false)
                    .ForContext("DeepLink", $"{uri?.ToString() ?? "null"}", false);

                if (!string.IsNullOrEmpty(uri?.Query))
                {
                    var query = HttpUtility.ParseQueryString(uri?.Query ?? "?");

                    // Keys with empty values are dropped, and each remaining key becomes a log
                    // property; for "?a=1&b=" only a is logged.
                    var dict = query.AllKeys.Where(k => !string.IsNullOrEmpty(query[k])).ToDictionary(k => k, k => query[k]);
                    loggerContext = loggerContext.ForContext(PropertyEnricher.Create(dict));
                }

                loggerContext.Information("Deep Link Received");
            }
            catch (Exception e)
            {
                Log.Error(e, "An error occurred");
            }

            if (uri == null)
            {
                // A null URI is still logged above as "null" before returning.
                return;
            }

            var tspIntegrationService = FreshIOC.Container.Resolve<ITSPIntegrationService>();
            if (await tspIntegrationService.GetTSPFromUri(uri) is ITSP tsp)
            {
                // The OR keeps an earlier true until OnSleep clears it. On a cold start
                // IsAppInBackground is null, so appIsInBackground is true and the flag becomes
                // true.
                IsLaunchedByTSP = IsLaunchedByTSP || appIsInBackground;
                Log.Debug("IsLaunchedByTSP: {IsLaunchedByTSP}", IsLaunchedByTSP);
                // launched via TSP
                await tspIntegrationService.IntegrateTSP(tsp);
            }

            // The base handler runs only after any TSP integration has finished.
            base.OnAppLinkRequestReceived(uri);
        }
        
        public static async Task ResetOnTapped (Page page)
        {

        }
    }

    public class LoginParameters
    {
        public string LastLoginUsername { get; set; }
    }
}
