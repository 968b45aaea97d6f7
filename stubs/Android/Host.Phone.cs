// Stands in for the Android platform: the device itself - the system services behind Context
// (activity and service manager, broadcasts, package manager, notifications, toasts, location) and
// the other apps on it. What the app shows or starts (and broadcasts it addresses to another app) is
// printed as one line and kept in a list.
//
// Host API (for the phone stand-in stubs/PhoneHost and for tests; see also MainLoop):
//   Settings      Phone.PackageName ("com.ixvanix.motion"), Phone.DataDirectory (IXVANIX_DATA, else
//                 a temp folder: the app's private folder; the XDG folders point into it, so
//                 SpecialFolder.Personal is DataDirectory/Documents and isolated storage is under
//                 DataDirectory/.local/share), Phone.Display, Phone.PlayServicesAvailable,
//                 Phone.GrantedPermissions (runtime permissions granted; SYSTEM_ALERT_WINDOW is not),
//                 Phone.Online (the network; off, the app's HTTP requests fail),
//                 Phone.ProcessKiller (what KillProcess does; default Environment.Exit(0))
//   The app       Phone.Start(application)          make it the running Application and run OnCreate
//                 Phone.LauncherIntent()            the MAIN/LAUNCHER intent of the app's launcher activity
//                 Phone.Launch(activity, intent)    run OnCreate/OnStart/OnResume of that activity
//                 Phone.StartActivity(intent)       as Context.StartActivity (links: VIEW intents)
//                 Phone.Sleep() / Resume() / Back() / Quit()   home button, back to the app, back key, finish
//                 Phone.Application, Phone.CurrentActivity, Phone.Activities, Phone.RunningServices
//                 Activity.PerformCreate/Start/Restart/Resume/Pause/Stop/Destroy/NewIntent (one step)
//   Events in     Phone.SendBroadcast(intent)       deliver to the app's [BroadcastReceiver]s
//                 Phone.GiveLocation(lat, lon, speedMps, bearing, timeMs, accuracy)   fused + GPS callbacks
//                 Phone.DeliverPush(data)           Firebase message to the app's messaging service
//                 Phone.TapNotification(id)         send the notification's content intent
//                 Dialog.Answer(button or text)     answer an open alert / action sheet / prompt
//   Seen (changed on the main thread: read them in MainLoop.Invoke or after MainLoop.WaitUntilIdle)
//                 Phone.Notifications (every posted one; Cancelled when gone), Phone.ActiveNotifications,
//                 Phone.Toasts, Phone.StartedActivities, Phone.OpenedUris, Phone.Broadcasts,
//                 Phone.Dialogs (open), Phone.LastLocation, Phone.BroadcastSent (event),
//                 Phone.Output (event, each printed line), Phone.Print(line) (print as the phone does)
//   Other apps    Phone.InstallPackage(package, label, launchActivity, providerAuthorities...),
//                 Phone.Packages, Phone.ServiceBinders["package/class"] = IBinder (what BindService connects to),
//                 Phone.ContentProviders[authority] = (method, arg, extras) => Bundle (ContentResolver.Call)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Util;

namespace Android.Host
{
    public static class Phone
    {
        static readonly object PrintGate = new object();
        static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        static int _startId;
        static Assembly[] _scanned = new Assembly[0];
        static Type[] _appTypes = new Type[0];

        static Phone()
        {
            var data = System.Environment.GetEnvironmentVariable("IXVANIX_DATA");
            DataDirectory = Path.GetFullPath(string.IsNullOrEmpty(data) ? Path.Combine(Path.GetTempPath(), "ixvanix-phone") : data);

            // The app's sandbox: its personal folder (SpecialFolder.Personal), isolated storage and
            // settings are in the data folder. HOME stays as it is for other programs.
            var documents = Directory.CreateDirectory(Path.Combine(DataDirectory, "Documents")).FullName;
            var config = Directory.CreateDirectory(Path.Combine(DataDirectory, ".config")).FullName;
            File.WriteAllText(Path.Combine(config, "user-dirs.dirs"), $"XDG_DOCUMENTS_DIR=\"{documents}\"\n");
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(DataDirectory, ".local", "share"));
        }

        public static string PackageName { get; set; } = "com.ixvanix.motion";
        public static string DataDirectory { get; }
        public static DisplayMetrics Display { get; } = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 2340, Density = 2.625f };
        public static bool PlayServicesAvailable { get; set; } = true;
        public static bool Online { get; set; } = true;

        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>
        {
            Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessBackgroundLocation, Manifest.Permission.PostNotifications,
            Manifest.Permission.Camera, Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage,
        };

        public static Action<int> ProcessKiller { get; set; } = pid => System.Environment.Exit(0);

        public static Android.App.Application Application { get; internal set; }
        public static List<Activity> Activities { get; } = new List<Activity>();
        public static Activity CurrentActivity => Activities.LastOrDefault(a => !a.IsDestroyed);
        public static IReadOnlyCollection<Service> RunningServices => Services.Values.ToList();

        public static List<Notification> Notifications { get; } = new List<Notification>();
        public static IEnumerable<Notification> ActiveNotifications => Notifications.Where(n => !n.Cancelled);
        public static List<string> Toasts { get; } = new List<string>();
        public static List<Intent> StartedActivities { get; } = new List<Intent>();
        public static List<string> OpenedUris { get; } = new List<string>();
        public static List<Intent> Broadcasts { get; } = new List<Intent>();
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();

        /// <summary>Every broadcast the app or the host sends, also those meant for other apps.</summary>
        public static event Action<Intent> BroadcastSent;
        public static event Action<string> Output;

        public static Dictionary<string, PackageInfo> Packages { get; } = new Dictionary<string, PackageInfo>();
        public static Dictionary<string, IBinder> ServiceBinders { get; } = new Dictionary<string, IBinder>();
        public static Dictionary<string, Func<string, string, Bundle, Bundle>> ContentProviders { get; } = new Dictionary<string, Func<string, string, Bundle, Bundle>>();

        internal static Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
        internal static List<Android.Gms.Location.LocationCallback> FusedCallbacks { get; } = new List<Android.Gms.Location.LocationCallback>();
        internal static List<ILocationListener> LocationListeners { get; } = new List<ILocationListener>();

        /// <summary>Phone state changes on the main thread: inline there, posted from other threads.</summary>
        internal static void OnMain(Action work)
        {
            if (MainLoop.IsMainThread)
                work();
            else
                MainLoop.Post(work);
        }

        public static void Print(string line)
        {
            lock (PrintGate)
                Console.WriteLine(line);
            Output?.Invoke(line);
        }

        public static PackageInfo InstallPackage(string packageName, string label = null, string launchActivity = null, params string[] providerAuthorities)
        {
            var info = new PackageInfo(packageName, label ?? packageName, launchActivity, providerAuthorities);
            Packages[packageName] = info;
            return info;
        }

        // ---- the app and its activities ----

        public static void Start(Android.App.Application application)
        {
            Application = application;
            MainLoop.Invoke(application.OnCreate);
        }

        public static Intent LauncherIntent() => Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(PackageName);

        public static T Launch<T>(T activity, Intent intent) where T : Activity
        {
            MainLoop.Invoke(() =>
            {
                activity.Intent = intent;
                Activities.Add(activity);
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            });
            return activity;
        }

        public static void StartActivity(Intent intent) => OnMain(() =>
        {
            StartedActivities.Add(intent);
            var type = ResolveActivity(intent);
            if (type == null && intent.Action == Intent.ActionView && intent.Data != null)
            {
                OpenedUris.Add(intent.Data.ToString());
                Print("[open uri] " + intent.Data);
                return;
            }

            Print("[activity] " + intent);
            if (type != null)
                MainLoop.Post(() => Deliver(type, intent));
        });

        /// <summary>A running activity of that class gets the intent (OnNewIntent); else one is created.</summary>
        static void Deliver(Type type, Intent intent)
        {
            // A live activity of the same class gets the intent through OnNewIntent and is brought
            // to the front, whatever the intent's flags or the activity's launch mode. Android
            // creates a new instance of a standard-mode activity unless flags say otherwise.
            var running = Activities.LastOrDefault(a => a.GetType() == type && !a.IsDestroyed);
            if (running == null)
            {
                Launch((Activity)Activator.CreateInstance(type), intent);
                return;
            }
            if (running.State == Activity.LifecycleState.Resumed)
                running.PerformPause();
            running.PerformNewIntent(intent);
            ToFront(running);
        }

        internal static void ToFront(Activity activity)
        {
            if (activity.State == Activity.LifecycleState.Stopped)
            {
                activity.PerformRestart();
                activity.PerformStart();
            }
            if (activity.State != Activity.LifecycleState.Resumed)
                activity.PerformResume();
        }

        internal static void ToBack(Activity activity)
        {
            if (activity.State == Activity.LifecycleState.Resumed)
                activity.PerformPause();
            if (activity.State == Activity.LifecycleState.Paused || activity.State == Activity.LifecycleState.Started)
                activity.PerformStop();
        }

        public static void Sleep() => MainLoop.Invoke(() => { if (CurrentActivity != null) ToBack(CurrentActivity); });
        public static void Resume() => MainLoop.Invoke(() => { if (CurrentActivity != null) ToFront(CurrentActivity); });

        public static void Back() => MainLoop.Invoke(() =>
        {
            if (Dialogs.Count > 0)
                Dialogs[Dialogs.Count - 1].Cancel();
            else
                CurrentActivity?.OnBackPressed();
        });

        public static void Quit() => MainLoop.Invoke(() =>
        {
            var activity = CurrentActivity;
            if (activity == null)
                return;
            activity.IsFinishing = true;
            ToBack(activity);
            activity.PerformDestroy();
        });

        internal static void KillProcess(int pid)
        {
            Print("[process killed]");
            // Only the own process id reaches ProcessKiller, and any other id is only printed,
            // whereas Android's Process.killProcess can also kill other processes of the same user
            // id.
            if (pid == System.Environment.ProcessId)
                ProcessKiller?.Invoke(pid);
        }

        // ---- services ----

        internal static ComponentName StartService(Intent intent)
        {
            // A component of another package, or a class not found among the app types, throws
            // here. Android's startService throws only for an implicit intent and returns null
            // when the service does not exist.
            var type = FindAppType(intent.Component, typeof(Service))
                ?? throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + intent);
            MainLoop.Post(() =>
            {
                var service = ServiceInstance(type);
                service.OnStartCommand(intent, 0, ++_startId);
            });
            return intent.Component;
        }

        internal static bool StopService(Intent intent)
        {
            var type = FindAppType(intent.Component, typeof(Service));
            if (type == null || !Services.ContainsKey(type))
                return false;
            MainLoop.Post(() => { if (Services.TryGetValue(type, out var service)) Destroy(service); });
            return true;
        }

        internal static void StopSelf(Service service) => MainLoop.Post(() => Destroy(service));

        static Service ServiceInstance(Type type)
        {
            if (!Services.TryGetValue(type, out var service))
            {
                service = (Service)Activator.CreateInstance(type, true);
                Services[type] = service;
                service.OnCreate();
            }
            return service;
        }

        static void Destroy(Service service)
        {
            if (!Services.TryGetValue(service.GetType(), out var running) || running != service)
                return;
            Services.Remove(service.GetType());
            service.StopForeground(true);
            service.OnDestroy();
        }

        internal static bool BindService(Intent intent, IServiceConnection connection)
        {
            var component = intent.Component;
            if (component == null)
                throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + intent);

            if (ServiceBinders.TryGetValue(component.FlattenToString(), out var binder))
            {
                MainLoop.Post(() => connection.OnServiceConnected(component, binder));
                return true;
            }

            var type = FindAppType(component, typeof(Service));
            if (type == null)
                return false;
            MainLoop.Post(() =>
            {
                var bound = ServiceInstance(type).OnBind(intent);
                if (bound != null)
                    connection.OnServiceConnected(component, bound);
            });
            return true;
        }

        internal static IEnumerable<Type> ServicesFor(string action) =>
            AppTypes().Where(t => typeof(Service).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));

        // ---- broadcasts ----

        public static void SendBroadcast(Intent intent) => OnMain(() =>
        {
            Broadcasts.Add(intent);
            BroadcastSent?.Invoke(intent);

            IEnumerable<Type> receivers;
            // A broadcast addressed to another package is only printed and recorded and reaches no
            // receiver, whereas Android delivers it to that app's receiver.
            if (intent.Component != null && intent.Component.PackageName != PackageName)
                Print("[broadcast] " + intent);
            if (intent.Component != null)
                receivers = new[] { FindAppType(intent.Component, typeof(BroadcastReceiver)) }.Where(t => t != null);
            else
                receivers = AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t)
                    && t.IsDefined(typeof(BroadcastReceiverAttribute))
                    && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));

            foreach (var type in receivers.ToList())
                MainLoop.Post(() => ((BroadcastReceiver)Activator.CreateInstance(type, true)).OnReceive(Android.App.Application.Context, intent));
        });

        // ---- notifications and toasts ----

        internal static void Notify(int id, Notification notification) => OnMain(() =>
        {
            // A notification without a channel id is shown here, whereas Android 8 and later drop
            // it for apps targeting that level.
            if (!string.IsNullOrEmpty(notification.ChannelId) && !Channels.ContainsKey(notification.ChannelId))
            {
                Print($"[notification {id} dropped: no channel {notification.ChannelId}]");
                return;
            }
            foreach (var shown in ActiveNotifications.Where(n => n.Id == id).ToList())
                shown.Cancelled = true;
            notification.Id = id;
            notification.Cancelled = false;
            Notifications.Add(notification);
            Print($"[notification {id}] {notification.Title}: {notification.Text}");
        });

        internal static void CancelNotification(int id) => OnMain(() =>
        {
            foreach (var shown in ActiveNotifications.Where(n => n.Id == id).ToList())
            {
                shown.Cancelled = true;
                Print($"[notification {id} cancelled]");
            }
        });

        public static void TapNotification(int id) => MainLoop.Invoke(() =>
        {
            var notification = ActiveNotifications.LastOrDefault(n => n.Id == id);
            if (notification == null)
                return;
            if (notification.AutoCancel)
                CancelNotification(id);
            (notification.ContentIntent ?? notification.FullScreenIntent)?.Send();
        });

        internal static void Toast(string text) => OnMain(() =>
        {
            Toasts.Add(text);
            Print("[toast] " + text);
        });

        // ---- location and push ----

        public static void GiveLocation(double latitude, double longitude, float speedMetersPerSecond, float bearing, long? timeMs = null, float accuracy = 5)
        {
            Location Fix(string provider) => new Location(provider)
            {
                Latitude = latitude,
                Longitude = longitude,
                Speed = speedMetersPerSecond,
                Bearing = bearing,
                Accuracy = accuracy,
                Time = timeMs ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };

            MainLoop.Invoke(() =>
            {
                LastLocation = Fix("fused");
                foreach (var callback in FusedCallbacks.ToList())
                    MainLoop.Post(() => callback.OnLocationResult(new Android.Gms.Location.LocationResult(new[] { Fix("fused") })));
                foreach (var listener in LocationListeners.ToList())
                    MainLoop.Post(() => listener.OnLocationChanged(Fix(LocationManager.GpsProvider)));
            });
        }

        public static Location LastLocation { get; private set; }

        public static void DeliverPush(IDictionary<string, string> data) =>
            Firebase.Messaging.FirebaseMessaging.Dispatch(service => service.OnMessageReceived(new Firebase.Messaging.RemoteMessage(data)));

        // ---- the app's declared components ----

        /// <summary>The classes of the loaded assemblies built against this stand-in.</summary>
        internal static IEnumerable<Type> AppTypes()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length != _scanned.Length)
            {
                _appTypes = assemblies
                    .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == typeof(Phone).Assembly.GetName().Name))
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .Where(t => t.IsClass && !t.IsAbstract)
                    .ToArray();
                _scanned = assemblies;
            }
            return _appTypes;
        }

        /// <summary>The Java name of a component class: Name in its attribute, else its full name.</summary>
        internal static string JavaName(Type type) =>
            type.GetCustomAttributes().Select(a => a.GetType().GetProperty("Name")?.GetValue(a) as string).FirstOrDefault(n => !string.IsNullOrEmpty(n))
            ?? type.FullName;

        internal static Type FindAppType(ComponentName component, Type baseType)
        {
            if (component == null || component.PackageName != PackageName)
                return null;
            return component.Type != null && baseType.IsAssignableFrom(component.Type)
                ? component.Type
                : AppTypes().FirstOrDefault(t => baseType.IsAssignableFrom(t) && (JavaName(t) == component.ClassName || t.FullName == component.ClassName));
        }

        internal static Type LauncherActivity() =>
            AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        static Type ResolveActivity(Intent intent)
        {
            if (intent.Component != null)
                return FindAppType(intent.Component, typeof(Activity));
            return AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)
                    && (f.DataScheme == null || f.DataScheme == intent.Data?.Scheme)));
        }
    }
}
