// Stands in for the Android platform: Android.App (Application, Activity, Service, notifications,
// PendingIntent, ActivityManager, the manifest attributes). The lifecycle methods are called by the
// phone stand-in (Android.Host.Phone) through the public Perform* steps, on the main loop.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Application : Context
    {
        readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { Phone.Application = this; }
        public Application(IntPtr handle, JniHandleOwnership transfer) : this() { }

        /// <summary>The running application (a plain one until the app's own is created).</summary>
        public static Context Context => Phone.Application ?? new Application();

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Add(callback);
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Remove(callback);

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in _callbacks.ToList())
                call(callback);
        }

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Activity : Context
    {
        public enum LifecycleState { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

        public Intent Intent { get; set; }
        public Application Application => Phone.Application;
        public Window Window { get; } = new Window();
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => State == LifecycleState.Destroyed;
        public LifecycleState State { get; private set; }
        public int ThemeResId { get; private set; }

        public void SetTheme(int resId) => ThemeResId = resId;

        public void Finish()
        {
            IsFinishing = true;
            MainLoop.Post(() =>
            {
                Phone.ToBack(this);
                if (!IsDestroyed)
                    PerformDestroy();
            });
        }

        /// <summary>
        /// This stub ignores nonRoot and always returns true. On Android, with nonRoot false, only
        /// a task's root activity moves and otherwise false is returned.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            Phone.Print("[task] moved to back");
            MainLoop.Post(() => Phone.ToBack(this));
            return true;
        }

        // One lifecycle step each, run on the main loop (the host calls them; Phone uses them).
        public void PerformCreate(Bundle savedInstanceState) => Step(LifecycleState.Created, () => OnCreate(savedInstanceState));
        public void PerformStart() => Step(LifecycleState.Started, OnStart);
        public void PerformRestart() => Step(State, OnRestart);
        public void PerformResume() => Step(LifecycleState.Resumed, OnResume);
        public void PerformPause() => Step(LifecycleState.Paused, OnPause);
        public void PerformStop() => Step(LifecycleState.Stopped, OnStop);
        public void PerformDestroy() => Step(LifecycleState.Destroyed, OnDestroy);
        public void PerformNewIntent(Intent intent) => Step(State, () => OnNewIntent(intent));

        void Step(LifecycleState state, Action call) => MainLoop.Invoke(() =>
        {
            State = state;
            call();
        });

        protected virtual void OnCreate(Bundle savedInstanceState) => Application?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        protected virtual void OnStart() => Application?.Dispatch(c => c.OnActivityStarted(this));
        protected virtual void OnRestart() { }
        protected virtual void OnResume() => Application?.Dispatch(c => c.OnActivityResumed(this));
        protected virtual void OnPause() => Application?.Dispatch(c => c.OnActivityPaused(this));
        protected virtual void OnStop() => Application?.Dispatch(c => c.OnActivityStopped(this));
        protected virtual void OnDestroy() => Application?.Dispatch(c => c.OnActivityDestroyed(this));
        protected virtual void OnNewIntent(Intent intent) { }

        /// <summary>A root activity goes to the background on back (Android 12 and later).</summary>
        public virtual void OnBackPressed() => MoveTaskToBack(true);

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
        RedeliverIntent = 3,
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    [Flags]
    public enum StopForegroundFlags
    {
        Detach = 2,
        Remove = 1,
    }

    public abstract class Service : Context
    {
        int _foregroundId;

        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);

        public void StartForeground(int id, Notification notification)
        {
            _foregroundId = id;
            Phone.Notify(id, notification);
        }

        public void StopForeground(StopForegroundFlags flags) => StopForeground(flags.HasFlag(StopForegroundFlags.Remove));

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && _foregroundId != 0)
                Phone.CancelNotification(_foregroundId);
            _foregroundId = 0;
        }

        public void StopSelf() => Phone.StopSelf(this);
    }

    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1,
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1,
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
    }

    public enum NotificationPriority
    {
        Min = -2,
        Low = -1,
        Default = 0,
        High = 1,
        Max = 2,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance) : this(id, name?.ToString(), importance) { }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
        public NotificationImportance Importance { get; set; }
        public int LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public bool ShouldVibrate { get; private set; }
        public Android.Net.Uri Sound { get; private set; }
        public Android.Media.AudioAttributes AudioAttributes { get; private set; }

        public void EnableVibration(bool vibration) => ShouldVibrate = vibration;

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes)
        {
            Sound = sound;
            AudioAttributes = audioAttributes;
        }
    }

    /// <summary>What the builder made; Id and Cancelled are set when it is posted and removed.</summary>
    public class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public bool Cancelled { get; internal set; }
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string BigText { get; internal set; }
        public string Category { get; internal set; }
        public int SmallIcon { get; internal set; }
        public Bitmap LargeIcon { get; internal set; }
        public int Color { get; internal set; }
        public int Priority { get; internal set; }
        public int Defaults { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public bool Ongoing { get; internal set; }
        public long[] Vibrate { get; internal set; }
        public int LightColor { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public PendingIntent FullScreenIntent { get; internal set; }

        internal Notification Copy() => (Notification)MemberwiseClone();

        public override string ToString() => $"Notification {Id} [{ChannelId}] {Title}: {Text}";
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static NotificationManager Instance { get; } = new NotificationManager();

        NotificationManager() { }

        /// <summary>
        /// This stub replaces a channel with an existing id wholesale. Android keeps such a
        /// channel's settings, such as light color and lockscreen visibility.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => Phone.OnMain(() => Phone.Channels[channel.Id] = channel);
        public void Notify(int id, Notification notification) => Phone.Notify(id, notification);
        public void Cancel(int id) => Phone.CancelNotification(id);

        public void CancelAll()
        {
            foreach (var id in Phone.ActiveNotifications.Select(n => n.Id).Distinct().ToList())
                Phone.CancelNotification(id);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
        Mutable = 0x02000000,
    }

    /// <summary>An intent the app hands over to be sent later, as the app, by whoever holds it.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        bool _sent;

        PendingIntent(Context context, Intent intent, PendingIntentFlags flags)
        {
            Intent = intent;
            Flags = flags;
            CreatorPackage = context?.PackageName ?? Phone.PackageName;
        }

        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }
        public bool IsActivity => true;
        public bool IsBroadcast => false;
        public string CreatorPackage { get; }
        /// <summary>
        /// Derived here from the package name's string hash, so it can vary between runs. On
        /// Android it is the creator's real uid.
        /// </summary>
        public int CreatorUid => 10000 + Math.Abs(CreatorPackage.GetHashCode() % 10000);

        /// <summary>
        /// This stub ignores requestCode and UpdateCurrent, and every call gives a new
        /// PendingIntent. Android returns the existing one for an equal request code and intent,
        /// with UpdateCurrent refreshing its extras.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(context, intent, flags);

        public void Send()
        {
            if (_sent && Flags.HasFlag(PendingIntentFlags.OneShot))
                throw new CanceledException();
            _sent = true;
            Phone.StartActivity(Intent);
        }

        public class CanceledException : Android.Util.AndroidException
        {
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        internal static ActivityManager Instance { get; } = new ActivityManager();

        ActivityManager() { }

        /// <summary>
        /// Each live activity counts as its own task here. On Android a task holds a stack of
        /// activities.
        /// </summary>
        public IList<AppTask> AppTasks => Phone.Activities.Where(a => !a.IsDestroyed).Select(a => new AppTask(a)).ToList();

        public class AppTask : Java.Lang.Object
        {
            readonly Activity _activity;
            internal AppTask(Activity activity) { _activity = activity; }

            public RecentTaskInfo TaskInfo => new RecentTaskInfo { TopActivity = new ComponentName(_activity.PackageName, _activity.GetType()) };

            public void MoveToFront()
            {
                Phone.Print("[task] moved to front");
                MainLoop.Post(() => Phone.ToFront(_activity));
            }
        }

        public class RecentTaskInfo : Java.Lang.Object
        {
            public ComponentName TopActivity { get; internal set; }
        }
    }

    // ---- manifest attributes: the phone reads them to find activities, services and receivers ----

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public bool AutoVerify { get; set; }
    }
}
