/*
 * Hosts the Xamarin.Forms app as the single-instance launcher activity and ties it to Android
 * lifecycle events, deep links and a partner telematics app. OnCreate initializes platform
 * libraries in a fixed order and loads App. It then registers platform services in the FreshIOC
 * container, tries to bind to the partner package's IPC service and hands the launch intent to
 * ITSPPlatformService. Later intents reach OnNewIntent and follow the same binding and integration
 * path. OnDestroy stops background services, waits for their shutdown tasks and ends the process.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using FFImageLoading;
using FFImageLoading.Forms.Platform;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Generic;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Routing;
using IxvaNix.Bypass.Mobile.Droid.Dependencies;
using IxvaNix.Bypass.Mobile.Droid.Extensions;
using IxvaNix.Bypass.Mobile.Droid.Services;
using IxvaNix.Bypass.Mobile.Droid.Services.Interfaces;
using IxvaNix.Bypass.Mobile.UI;
using IxvaNix.Bypass.Mobile.UI.ApplicationLifeCycle;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup;
using Serilog;
using SVG.Forms.Plugin.Droid;
using Xamarians.CropImage.Droid;

using Timer = IxvaNix.Bypass.Mobile.Core.Generic.Timer;
using GeolocationHelper = IxvaNix.Bypass.Mobile.Droid.Services.GeolocationHelper;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace IxvaNix.Bypass.Mobile.Droid
{
    //note to self: the label is the title of the screen in the native app bar. to hide lable, set it to " "
    [Activity(Label = "IxvaNix for TSPs",
        Icon = "@mipmap/ic_launcher",
        RoundIcon = "@mipmap/ic_launcher_round",
        Theme = "@style/SplashTheme",
        ConfigurationChanges = ConfigChanges.Mcc | ConfigChanges.Mnc | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.UiMode | ConfigChanges.ScreenSize,
        MainLauncher = true, LaunchMode = Android.Content.PM.LaunchMode.SingleInstance)]
    [IntentFilter(new string[] { Android.Content.Intent.ActionView },
        DataScheme = "ixvanixmotion",
        AutoVerify = true,
        Categories = new string[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault })]
    public class MainActivity : FormsAppCompatActivity
    {
        // Static, so other code can read visibility without an activity reference; it starts true,
        // is cleared in OnPause and is set again in OnResume.
        public static bool IsInForeground {  get; private set; } = true;

        // Package checked by IsOmnitracsInstalled and used as the component's package when
        // binding.
        private readonly string OMNITRACS_PACKAGE_NAME = "com.xata.ignition";

        private IAppSettingsService _settingsService;
        // Channel id that CreateNotificationChannel registers on API 26 and later.
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;

        protected override void OnCreate(Bundle bundle)
        {
            Log.Information("Native Lifecycle Event: {Event}", nameof(OnCreate));
            
            MainApplication.Instance.LogIntent(Intent, $"{nameof(MainActivity)}.{nameof(OnCreate)}()");

            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Switches from the splash theme named in the Activity attribute to the main theme;
            // this must run before base.OnCreate so the window is created with the main theme.
            SetTheme(Resource.Style.MainTheme);

            base.OnCreate(bundle);

            // Initialize Microsoft Azure Notification Hub
            WindowsAzure.Messaging.NotificationHubs.NotificationHub.Start(
                this.Application, 
                "Motion",
                "Endpoint=sb://notifications.example/;SharedAccessKeyName=<your-key-name>;SharedAccessKey=<your-access-key>");

            
            // Create NotificationChannel, but only on API 26+ because
            // the NotificationChannel class is not in the Support Library.
            CreateNotificationChannel();

            Xamarin.Essentials.Platform.Init(this, bundle);

            AsyncHelper.HandleUnobservedTaskExceptions();
            AsyncHelper.CurrentDomainOnUnhandledException();

            Log.Debug("Initializing Xamarin");
            global::Xamarin.Forms.Forms.Init(this, bundle);

            // Converts pixels to density-independent units; for example, 1080 px at density 2.625
            // gives 411.43, which the int cast truncates to 411.
            App.ScreenWidth = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);
            App.ScreenHeight = (int)(Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);

            // FFImageLoading downloads go through an HttpClient built on the handler returned by
            // HttpMessageHandlerFactory.Get(false).
            var messageHandler = HttpMessageHandlerFactory.Get(false);
            ImageService.Instance.Initialize(new FFImageLoading.Config.Configuration
            {
                HttpClient = new System.Net.Http.HttpClient(messageHandler)
            });
            Log.Debug("Initialize FFImageLoader");
            CachedImageRenderer.Init();

            // Setup SVG Rendering
            SvgImageRenderer.Init();

            // Init the CropImage options
            CropImageServiceAndroid.Initialize(this);

            Log.Debug("Initialize Popup Plugin");
            Popup.Init(this);
            // Gives the current-activity plugin this activity; the lifecycle callbacks in
            // MainApplication keep it updated afterwards.
            CrossCurrentActivity.Current.Init(this, bundle);

            RemoteNotificationsCoreService.Initialize(Intent);

            // Keep the screen on while the app is visible
            Window?.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);

            Log.Debug("Load Application");
            LoadApplication(new App());

            // Resize mode makes the soft keyboard shrink the Forms layout instead of covering it.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()
                .UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            // Runs after LoadApplication but before StartLaunchIntentTSPIntegration at the end of
            // OnCreate, which resolves ITSPPlatformService and needs this registration to exist.
            RegisterPlatformServices();

            _settingsService = FreshIOC.Container.Resolve<IAppSettingsService>();

            // When App sends the OmniUserRegisterd message, the activity binds to the partner
            // service; OnDestroy unsubscribes with the same sender and key.
            Xamarin.Forms.MessagingCenter.Subscribe<App>((App)Xamarin.Forms.Application.Current, "OmniUserRegisterd", RegisterOmniBroadcast);

            TrySetupOmnitracs();

            // Init Intent launching
            StartLaunchIntentTSPIntegration(Intent);
        }

        // Occurs when coming into foreground
        protected override void OnResume()
        {
            Log.Information("Native Lifecycle Event: {Event}", nameof(OnResume));

            IsInForeground = true;
            base.OnResume();
        }

        // Occurs only when the activity is destroyed
        protected override void OnDestroy()
        {
            Log.ForContext("IsFinishing", this.IsFinishing)
                .Information("Native Lifecycle Event: {Event}", nameof(OnDestroy));

            // The three shutdown tasks start first so they run while the synchronous stops below
            // execute; any service that resolves to null contributes a completed task instead.
            var closeTask = Task.WhenAll(
                GeolocationHelper.Current?.Stop() ?? Task.CompletedTask,
                FreshIOC.Container.Resolve<IRemoteConfigurationService>()?.StopRefreshService() ?? Task.CompletedTask,
                FreshIOC.Container.Resolve<IDrivingModeRouter>()?.TryExitDrivingMode(false) ?? Task.CompletedTask);

            FreshIOC.Container.Resolve<ITelemetryService>()?.Stop();

            FreshIOC.Container.Resolve<IAppLifeCycleService>()?.OnBackground();
            FreshIOC.Container.Resolve<AuthenticationBackgroundService>()?.Stop();

            // Blocks the calling thread until all three tasks finish, so those services have
            // stopped before the process is killed below.
            AsyncHelper.RunSync(async () => await closeTask);

            Timer.CancelAll();

            Xamarin.Forms.MessagingCenter.Unsubscribe<App>((App)Xamarin.Forms.Application.Current, "OmniUserRegisterd");
            Log.ForContext("IsFinishing", this.IsFinishing).Information("AppClosed");

            base.OnDestroy();

            // Ends the whole process after cleanup, so the next launch starts in a fresh process
            // and OnCreate runs its full initialization again.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        // Occurs when going into background
        protected override void OnPause()
        {
            base.OnPause();

            IsInForeground = false;
            Log.ForContext("IsFinishing", this.IsFinishing).Information("Native Lifecycle Event: {Event}", nameof(OnPause));
        }

        protected override void OnNewIntent(Intent intent)
        {
            Log.Information("Native Lifecycle Event: {Event}", nameof(OnNewIntent));
            
            MainApplication.Instance.LogIntent(intent, $"{nameof(OnNewIntent)}");

            // Only an intent whose integration partner is TelematicsProvider.Omnitracs retries the
            // binding; every intent, null included, still goes to StartLaunchIntentTSPIntegration.
            if (intent != null)
            {
                var integrationPartner = intent.GetIntegrationPartner();

                if (integrationPartner == TelematicsProvider.Omnitracs)
                {
                    TrySetupOmnitracs();
                }
            }

            //Handle Notification intents
            StartLaunchIntentTSPIntegration(intent);

            base.OnNewIntent(intent);
        }

        // Binds only when the partner package is installed and the shared connection is not yet
        // bound, so repeated calls from OnCreate and OnNewIntent do not bind twice. Both async
        // checks run synchronously on the calling thread. Any exception, including a failed parse
        // in IsOmniUser, is logged and swallowed here. isOmniUser only appears in the log context.
        private void TrySetupOmnitracs()
        {
            try
            {
                var isOmniUser = AsyncHelper.RunSync(() => IsOmniUser());
                var isOmniInstalled = AsyncHelper.RunSync(() => IsOmnitracsInstalled());

                if (isOmniInstalled && !OmnitracsServiceConnection.CurrentXRSConnection.IsBound)
                {
                    Log.ForContext("TelematicsProvider", TelematicsProvider.Omnitracs.ToString())
                        .ForContext("isOmniUser", isOmniUser)
                        .ForContext("isOmniInstalled", isOmniInstalled)
                        .ForContext("IsBound", OmnitracsServiceConnection.CurrentXRSConnection.IsBound)
                        .Information("Omnitracs Integration");

                    BindToOmnitracsService();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error setting up Omnitracs service");
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Log.Information("Option Item Selected {Item}", item?.TitleFormatted?.ToString() ?? "null");

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // Lets an open popup consume the back press; base.OnBackPressed is passed in to run
            // when no popup handles it.
            Popup.SendBackPressed(base.OnBackPressed);
        }

        protected override void OnStop()
        {
            Log.ForContext("IsFinishing", this.IsFinishing).Information("Native Lifecycle Event: {Event}", nameof(OnStop));
            base.OnStop();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (permissions.ToList().Any(x => x.Contains("WRITE_EXTERNAL_STORAGE")))
            {
                Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, new Permission[2]);
            }
            else
            {
                Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private void BindToOmnitracsService()
        {
            Log.Debug("Binding to Omnitracs Service");

            // Explicit component intent for the partner app's IPCCommunicator service. AutoCreate
            // starts the service if it is not running, and the shared connection object receives
            // the binder. isBound only reports whether the bind request was accepted.
            var isBound = BindService(
                new Intent().SetComponent(new ComponentName(OMNITRACS_PACKAGE_NAME, "com.xata.ignition.communicator.IPCCommunicator")),
                OmnitracsServiceConnection.CurrentXRSConnection,
                Android.Content.Bind.AutoCreate);
            
            Log.Debug($"Omnitracs isBound: {isBound}");
        }

        // Checks if Omnitracs is installed on device. 
        // returns a bool
        private async Task<bool> IsOmnitracsInstalled()
        {
            try
            {
                var pm = Android.App.Application.Context.PackageManager;
                // GetPackageInfo throws NameNotFoundException when the package is absent, which
                // selects the false branch; either way the outcome is stored as the
                // IsOmniInstalled global setting.
                pm?.GetPackageInfo(OMNITRACS_PACKAGE_NAME, 0);

                await _settingsService.SaveGlobalSetting(nameof(AppSettings.IsOmniInstalled), true.ToString());
                return true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                await _settingsService.SaveGlobalSetting(nameof(AppSettings.IsOmniInstalled), false.ToString());
                return false;
            }
        }

        private async Task<bool> IsOmniUser()
        {
            // With no stored provider the user counts as not a partner user; otherwise the stored
            // text must parse as a TelematicsProvider name, and Enum.Parse throws on any other
            // value.
            var telemetryProvider = await _settingsService.GetGlobalSetting(nameof(AppSettings.TelematicsProvider));
            
            if (telemetryProvider is null)
            {
                return false;
            }

            var telematicsProviderName = (TelematicsProvider)Enum.Parse(typeof(TelematicsProvider), telemetryProvider?.Value);

            return telematicsProviderName is TelematicsProvider.Omnitracs;
        }

        private void RegisterOmniBroadcast(App app)
        {
            BindToOmnitracsService();
        }

        private void CreateNotificationChannel()
        {
            // Notification channels are new in API 26 (and not a part of the
            // support library).
            if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            NotificationChannel channel = new NotificationChannel(
                CHANNEL_ID,
                "FCM Notifications", 
                NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        // async void lets OnCreate and OnNewIntent start this without waiting; the try block keeps
        // exceptions from escaping, because an async void method has no task to carry them.
        private async void StartLaunchIntentTSPIntegration(Intent intent)
        {
            Log.Debug("Starting StartLaunchIntentTSPIntegration() from intent {Intent}", intent);
            
            try
            {
                var integrationPartner = intent?.GetIntegrationPartner();

                if (integrationPartner == TelematicsProvider.Google)
                {
                    // A missing id yields 0, and only a positive id cancels the notification with
                    // that id before integration continues.
                    var notificationId = intent?.GetNotificationId() ?? 0;
                    
                    if(notificationId > 0)
                    {
                        var manager = (NotificationManager)GetSystemService(NotificationService);
                        manager?.Cancel(notificationId);
                    }
                }
                
                // Every intent, whatever its partner, is passed on unchanged for integration.
                var tspPlatformService = FreshIOC.Container.Resolve<ITSPPlatformService>();
                await tspPlatformService.IntegrateTSP(intent);
            }
            catch (Exception e)
            {
                Log.Error(e, "An error occurred");
            }
        }


        private void RegisterPlatformServices()
        {
            FreshIOC.Container.Register<ITSPPlatformService, TSPPlatformService>();
            FreshIOC.Container.Register<ISecureStorageService, KeyStoreSecureStorageService>().AsSingleton();
        }
    }
}
