/*
 * Runs a background location-tracking Android service that picks one of two location sources when
 * it is created: the fused provider when Google Play Services reports success, and the platform
 * LocationManager otherwise. OnCreate also posts the persistent location notification, making the
 * service foreground on Android O and later or posting an ongoing notification on older versions.
 * The choice of source is stored in _googlePlayServicesInstalled, which OnCreate sets before
 * Android delivers any start command, and OnStartCommand and StopService both read it. Each start
 * command then either begins updates from that source or, for GeolocationHelper's STOP action,
 * tears them down. OnDestroy removes whichever updates were registered and clears every field.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Location;
using Android.Locations;
using Android.OS;
using Android.Widget;

using AndroidX.Core.App;
using AndroidX.Core.Content;

using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Droid.Helpers;

using Serilog;

using Xamarin.Essentials;
using Xamarin.Forms;
using static Android.Gms.Common.GoogleApiAvailability;

namespace IxvaNix.Bypass.Mobile.Droid.Services
{
    /// <summary>
    /// Not exported: only this app starts or stops it; the intent filter does not open it to other
    /// apps.
    /// </summary>
    [Service(Label = "GeolocationForegroundService", Exported = false)]
    [IntentFilter(new String[] { "com.ixvanix.motion.GeolocationForegroundService" })]
    public class GeolocationForegroundService : Service
    {
        // Created in OnCreate only on the Play Services path, so it stays null on the
        // LocationManager path.
        private FusedLocationProviderClient _fusedLocationProviderClient;
        private FusedLocationProviderCallback _callback;
        private NotificationManager _manager;

        // Set only by InitializeLocationManager, which runs when Play Services is unavailable.
        private LocationManager _locationManager;
        private LocationListener _listener;
        // Holds the first provider that matches the criteria in InitializeLocationManager, or an
        // empty string when none match; it is logged and then cleared on destroy.
        private string _locationProvider;

        private int UPDATE_INTERVAL = 3000; // In milliseconds
        private int FASTEST_UPDATE_INTERVAL = 1000; // In milliseconds
        // Notification id passed to StartForeground on Android O and later.
        private int SERVICE_RUNNING_NOTIFICATION_ID = 1000;
        private int REQUEST_LOCATION = 1;
        private int MIN_DISTANCE_FILTER = 5; // In meters
        // Notification id for the pre-O ongoing notification; StopService cancels the notification
        // by this same id.
        private int LEGACY_LOCATION_NOTIFICATION_ID = 1;
        // The true default is overwritten in OnCreate before any start command is handled.
        private bool _googlePlayServicesInstalled = true;

        public override void OnCreate()
        {
            base.OnCreate();

            // With no current activity, or one that is finishing, the service stops before any
            // client, listener or notification exists, so every field stays null; the null checks
            // in OnDestroy cover this case.
            if (Xamarin.Essentials.Platform.CurrentActivity == null || Xamarin.Essentials.Platform.CurrentActivity.IsFinishing)
            {
                Log.Warning("GeolocationForegroundService.OnCreate: Platform.CurrentActivity is null or finishing.  Stopping Service");
                StopForeground(StopForegroundFlags.Remove);
                StopSelf();
                return;
            }

            // Any result other than Success selects the LocationManager path for the service's
            // whole lifetime.
            if (IsGooglePlayServicesInstalled())
            {
                _googlePlayServicesInstalled = true;
                _fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(this);
            }
            else
            {
                _googlePlayServicesInstalled = false;
                InitializeLocationManager();
            }

            // Notification channels exist only from Android O, and the channel must be registered
            // before a notification that names its id is built.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                string name = "GeolocationServiceChannel";
                string description = "Notifiy the user of gps tracking while app is in background";
                var importance = NotificationImportance.High;
                string id = "location_notification";

                NotificationChannel channel = new NotificationChannel(id, name, importance)
                {
                    Description = description
                };

                Intent notificationIntent = new Intent(Android.App.Application.Context, typeof(MainActivity));
                var manager = (NotificationManager)GetSystemService(NotificationService);
                manager.CreateNotificationChannel(channel);
                // Tapping the notification opens MainActivity; the Immutable flag fixes the
                // wrapped intent.
                var pIntent = PendingIntent.GetActivity(Android.App.Application.Context, 0, notificationIntent, PendingIntentFlags.Immutable);

                var notification = new NotificationCompat.Builder(this, id)
                    .SetContentIntent(pIntent)
                    .SetContentTitle("IxvaNix Is Using Your Location")
                    .SetSmallIcon(Resource.Drawable.ic_stat_logo)
                    .SetContentText("IxvaNix is using your location to detect sites and alerts while the app is in the background.")
                    .Build();

                // Makes the service foreground, with notification id 1000, so it keeps running
                // while the app is in the background.
                StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);
            }
            else
            {
                // Before Android O there is no channel, and the notification is only posted with
                // SetOngoing so it cannot be swiped away; _manager is kept so that StopService can
                // cancel it.
                Intent notificationIntent = new Intent(Android.App.Application.Context, typeof(MainActivity));
                _manager = (NotificationManager)GetSystemService(NotificationService);
                var pIntent = PendingIntent.GetActivity(Android.App.Application.Context, 0, notificationIntent, PendingIntentFlags.Immutable);

                var notification = new NotificationCompat.Builder(this)
                    .SetContentIntent(pIntent)
                    .SetContentTitle("IxvaNix Is Using Your Location")               
                    .SetSmallIcon(Resource.Drawable.ic_stat_logo)
                    .SetContentText("IxvaNix is using your location to detect sites and alerts while the app is in the background.")
                    .SetOngoing(true)
                    .Build();

                _manager.Notify(LEGACY_LOCATION_NOTIFICATION_ID, notification);
            }
        }

        public override void OnDestroy()
        {
            Log.Verbose("GeolocationForegroundService.OnDestroy");

            // Each removal is guarded because _callback and _listener are set only once updates
            // were requested on that path.
            if (_callback != null)
            {
                _fusedLocationProviderClient?.RemoveLocationUpdates(_callback);
            }
            if (_listener != null)
            {
                _locationManager?.RemoveUpdates(_listener);
            }

            _fusedLocationProviderClient = null;
            _callback = null;
            _manager = null;
            _locationManager = null;
            _listener = null;
            _locationProvider = null;

            base.OnDestroy();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // This repeats the activity check from OnCreate; NotSticky means the system does not
            // recreate the service after killing it.
            if (Xamarin.Essentials.Platform.CurrentActivity == null || Xamarin.Essentials.Platform.CurrentActivity.IsFinishing)
            {
                Log.Warning("GeolocationForegroundService.OnStartCommand: Platform.CurrentActivity is null or finishing.  Stopping Service");
                StopSelf();
                return StartCommandResult.NotSticky;
            }

            // A null intent is only logged, and no update path is started.
            if (intent == null)
            {
                Log.Warning("Invalid start intent");
            }
            else
            {
                //if start action (or the exported action) then start service
                if (intent.Action != GeolocationHelper.STOP_ACTION)
                {
                    // Any action other than STOP starts updates, so a second start request
                    // registers again.
                    if (_googlePlayServicesInstalled)
                    {
                        StartFusedLocationService();
                    }
                    else
                    {
                        StartLocationManagerService();
                    }
                }
                //if stop action then stop the service
                else
                {
                    StopService();
                }
            }

            return StartCommandResult.NotSticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            // Binding returns no IBinder; the service is driven only through start intents.
            return null!;
        }

        //check for Google Play Services.  If found then proceed if not found then use native Geolocation service
        private bool IsGooglePlayServicesInstalled()
        {
            // Instance resolves to GoogleApiAvailability.Instance through the static using
            // directive.
            int queryResult = Instance.IsGooglePlayServicesAvailable(this);

            if (queryResult == ConnectionResult.Success)
            {
                Log.Debug("Google Play Services is installed");
                return true;
            }

            return false;
        }

        private void InitializeLocationManager()
        {
            _locationManager = (LocationManager)GetSystemService(LocationService);

            // The criteria ask for fine accuracy with bearing and speed; passing false to
            // GetProviders includes providers that are currently disabled.
            var criteria = new Criteria
            {
                Accuracy = Accuracy.Fine,
                BearingAccuracy = Accuracy.High,
                SpeedAccuracy = Accuracy.High,
                BearingRequired = true,
                SpeedRequired = true,
                AltitudeRequired = false
            };

            var providers = _locationManager.GetProviders(criteria, false);

            if (providers.Any())
            {
                _locationProvider = providers.First();
            }
            else
            {
                _locationProvider = string.Empty;

                // The null-conditional call is skipped when no IGeolocationUpdateService
                // implementation is registered.
                DependencyService.Get<IGeolocationUpdateService>()?.OnGpsChipNotFound();
            }

            Log.Information("Using Location Provider: {_locationProvider}", _locationProvider);
        }

        public void StartFusedLocationService()
        {
            var locationRequest = new LocationRequest();
            // High-accuracy updates are preferred every 3000 ms and accepted as often as every
            // 1000 ms.
            locationRequest.SetPriority(LocationRequest.PriorityHighAccuracy);
            locationRequest.SetInterval(UPDATE_INTERVAL);
            locationRequest.SetFastestInterval(FASTEST_UPDATE_INTERVAL);

            // Tracking stops only when background, fine and coarse location are all ungranted; any
            // single grant lets it continue.
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessBackgroundLocation) != Permission.Granted && ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted && ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
            {
                Log.Warning("Location Permissions Denied. Cannot start location tracking");

                var toast = Toast.MakeText(Android.App.Application.Context, "IxvaNix uses your devices location to bypass weigh stations and detect road alerts.  Please allow IxvaNix access to device location.", ToastLength.Short);

                if (toast != null)
                {
                    toast.Show();
                }
                StopSelf();
                return;
            }
            // The callback is stored so that StopService and OnDestroy remove the same instance
            // they registered.
            _callback = FusedLocationProviderCallback.Instance;

            // Updates are delivered on the calling thread's looper, which is the main thread when
            // this is called from OnStartCommand.
            _fusedLocationProviderClient.RequestLocationUpdatesAsync(locationRequest, _callback, Looper.MyLooper());
        }

        public void StartLocationManagerService()
        {
            Log.Debug("Starting Location Manager Service");

            // A new listener is created on each call; updates come from the GPS provider, at most
            // every 1000 ms and only after a move of 5 m.
            _listener = new LocationListener();

            _locationManager.RequestLocationUpdates(
                LocationManager.GpsProvider,
                FASTEST_UPDATE_INTERVAL,
                MIN_DISTANCE_FILTER,
                _listener,
                Looper.MyLooper());
        }

        // Cancels the pre-O notification (_manager is null on O and later), leaves foreground,
        // stops, and then removes updates from the path chosen in OnCreate; exceptions are logged
        // and not rethrown.
        private void StopService()
        {
            try
            {
                Log.Verbose("Stopping GeolocationForegroundService");

                // Stop listening for location updates and release resources
                _manager?.Cancel(LEGACY_LOCATION_NOTIFICATION_ID);
                StopForeground(true);
                StopSelf();

                if (_googlePlayServicesInstalled)
                {
                    _fusedLocationProviderClient.RemoveLocationUpdates(_callback);
                }
                else
                {
                    _locationManager.RemoveUpdates(_listener);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error stopping GeolocationForegroundService");
            }
        }
    }

    /// <summary>
    /// Wraps a service reference for binding clients; GeolocationServiceConnection toggles IsBound.
    /// </summary>
    public class GeolocationForegroundServiceBinder : Binder
    {
        private readonly GeolocationForegroundService service;

        public bool IsBound { get; set; }

        public GeolocationForegroundServiceBinder(GeolocationForegroundService service)
        {
            this.service = service;
        }

        public GeolocationForegroundService GetGeolocationForegroundService()
        {
            return service;
        }
    }
}
