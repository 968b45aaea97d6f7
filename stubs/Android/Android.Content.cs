// Stands in for the Android platform: Android.Content, Android.Content.PM and Android.Content.Res
// (Context, Intent, ComponentName, BroadcastReceiver, ContentResolver, PackageManager, Resources).
// A Context hands every request to the phone stand-in (Android.Host.Phone).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string ActivityService = "activity";
        public const string LocationService = "location";

        public string PackageName => Phone.PackageName;
        public PackageManager PackageManager => PackageManager.Instance;
        public Resources Resources => Resources.Instance;
        public ContentResolver ContentResolver => ContentResolver.Instance;

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            NotificationService => NotificationManager.Instance,
            ActivityService => ActivityManager.Instance,
            LocationService => Android.Locations.LocationManager.Instance,
            _ => null,
        };

        public void StartActivity(Intent intent) => Phone.StartActivity(intent);
        public ComponentName StartService(Intent service) => Phone.StartService(service);
        /// <summary>
        /// Same as StartService in this stub. Android also requires the service to call
        /// StartForeground soon after, or the app is stopped.
        /// </summary>
        public ComponentName StartForegroundService(Intent service) => Phone.StartService(service);
        public bool StopService(Intent service) => Phone.StopService(service);
        public void SendBroadcast(Intent intent) => Phone.SendBroadcast(intent);
        /// <summary>
        /// The flags are not passed on, so AutoCreate makes no difference here. On Android a bind
        /// without it does not create the service.
        /// </summary>
        public bool BindService(Intent service, IServiceConnection connection, Bind flags) => Phone.BindService(service, connection);

        public Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(Directory.CreateDirectory(Path.Combine(Phone.DataDirectory, "external", type ?? "")).FullName);
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        Bundle _extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext?.PackageName ?? Phone.PackageName, type); }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ComponentName Component { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public List<string> Categories { get; } = new List<string>();

        /// <summary>A copy of the extras, or null when there are none.</summary>
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetComponent(ComponentName component) { Component = component; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        Bundle ExtrasForWrite => _extras ??= new Bundle();

        public Intent PutExtra(string name, string value) { ExtrasForWrite.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { ExtrasForWrite.PutInt(name, value); return this; }
        public Intent PutExtra(string name, bool value) { ExtrasForWrite.PutBoolean(name, value); return this; }

        public Intent PutExtras(Bundle extras)
        {
            if (extras != null)
                ExtrasForWrite.PutAll(extras);
            return this;
        }

        public string GetStringExtra(string name) => _extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => _extras?.GetInt(name, defaultValue) ?? defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras?.GetBoolean(name, defaultValue) ?? defaultValue;

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Categories.Count > 0) parts.Add("cat=[" + string.Join(",", Categories) + "]");
            if (Data != null) parts.Add("dat=" + Data);
            if (Flags != 0) parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            if (Component != null) parts.Add("cmp=" + Component.FlattenToString());
            if (_extras != null && !_extras.IsEmpty) parts.Add("(has extras)");
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public ComponentName(string packageName, Type type) : this(packageName, Phone.JavaName(type)) { Type = type; }

        public string PackageName { get; }
        public string ClassName { get; }
        internal Type Type { get; }

        public static ComponentName CreateRelative(string packageName, string className) =>
            new ComponentName(packageName, className.StartsWith(".") ? packageName + className : className);

        public string FlattenToString() => PackageName + "/" + ClassName;
        public override string ToString() => "ComponentInfo{" + FlattenToString() + "}";
    }

    public interface IServiceConnection : IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>Calls go to the content providers the phone stand-in knows (Phone.ContentProviders).</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public const string SchemeAndroidResource = "android.resource";

        internal static ContentResolver Instance { get; } = new ContentResolver();

        ContentResolver() { }

        public Bundle Call(Android.Net.Uri uri, string method, string arg, Bundle extras)
        {
            if (!Phone.ContentProviders.TryGetValue(uri.Authority ?? "", out var provider))
                throw new Java.Lang.IllegalArgumentException("Unknown URI " + uri);
            return provider(method, arg, extras?.Marshalled())?.Marshalled();
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        Providers = 8,
        MetaData = 128,
    }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1,
        Mnc = 2,
        Keyboard = 16,
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    /// <summary>Answers from the app itself and the packages installed on the phone stand-in.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static PackageManager Instance { get; } = new PackageManager();

        PackageManager() { }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => Find(packageName).For(flags);

        public IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags) =>
            new[] { Own() }.Concat(Phone.Packages.Values).Select(p => p.For(flags)).ToList();

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags) => Find(packageName).ApplicationInfo;

        public string GetApplicationLabel(ApplicationInfo info) => info.LoadLabel(this);

        /// <summary>
        /// The launch intent here carries no flags. Android's has NewTask set.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName == Phone.PackageName)
            {
                var launcher = Phone.LauncherActivity();
                return launcher == null ? null : Launch(new ComponentName(packageName, launcher));
            }
            return Phone.Packages.TryGetValue(packageName, out var info) && info.LaunchActivity != null
                ? Launch(new ComponentName(packageName, info.LaunchActivity))
                : null;
        }

        static Intent Launch(ComponentName component) =>
            new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetComponent(component);

        /// <summary>
        /// The app's own label is its package name in this stub. Android reads it from the app's
        /// manifest.
        /// </summary>
        static PackageInfo Own() => new PackageInfo(Phone.PackageName, Phone.PackageName, Phone.LauncherActivity()?.FullName, new string[0]);

        static PackageInfo Find(string packageName)
        {
            if (packageName == Phone.PackageName)
                return Own();
            return Phone.Packages.TryGetValue(packageName ?? "", out var info) ? info : throw new NameNotFoundException(packageName);
        }

        public class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        readonly string[] _authorities;

        internal PackageInfo(string packageName, string label, string launchActivity, string[] authorities)
        {
            PackageName = packageName;
            LaunchActivity = launchActivity;
            _authorities = authorities ?? new string[0];
            ApplicationInfo = new ApplicationInfo(packageName, label);
        }

        public string PackageName { get; }
        public ApplicationInfo ApplicationInfo { get; }
        public ProviderInfo[] Providers { get; private set; }
        internal string LaunchActivity { get; }

        /// <summary>The providers are filled in only when asked for, as on Android.</summary>
        internal PackageInfo For(PackageInfoFlags flags) => new PackageInfo(PackageName, ApplicationInfo.Label, LaunchActivity, _authorities)
        {
            Providers = flags.HasFlag(PackageInfoFlags.Providers)
                ? _authorities.Select(a => new ProviderInfo { Authority = a, PackageName = PackageName }).ToArray()
                : null,
        };
    }

    public class ProviderInfo : Java.Lang.Object
    {
        public string Authority { get; set; }
        public string PackageName { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        internal ApplicationInfo(string packageName, string label)
        {
            PackageName = packageName;
            Label = label;
        }

        public string PackageName { get; }
        internal string Label { get; }

        public string LoadLabel(PackageManager pm) => Label;
        /// <summary>
        /// Always a blank 96×96 bitmap in this stub. Android loads the package's own icon.
        /// </summary>
        public Drawable LoadIcon(PackageManager pm) => new BitmapDrawable(Android.Graphics.Bitmap.CreateBitmap(96, 96, Android.Graphics.Bitmap.Config.Argb8888));
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static Resources Instance { get; } = new Resources();

        Resources() { }

        public Android.Util.DisplayMetrics DisplayMetrics => Phone.Display;
    }
}
