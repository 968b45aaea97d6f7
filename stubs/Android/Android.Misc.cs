// Stands in for the Android platform: Android.Locations (LocationManager, GPS fixes from the phone
// stand-in), Android.Media, Android.Net.Uri, Android.Provider.Settings, Android.Util (Log writes to
// the console as logcat would), Android.Manifest and Android.Resource (framework ids).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Runtime;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Speed { get; set; }
        public float Bearing { get; set; }
        public float Accuracy { get; set; }
        public long Time { get; set; }
    }

    public enum Accuracy
    {
        NoRequirement = 0,
        Fine = 1,
        Coarse = 2,
        Low = 1,
        Medium = 2,
        High = 3,
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public Accuracy BearingAccuracy { get; set; }
        public Accuracy SpeedAccuracy { get; set; }
        public bool BearingRequired { get; set; }
        public bool SpeedRequired { get; set; }
        public bool AltitudeRequired { get; set; }
    }

    public interface ILocationListener : IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras);
    }

    /// <summary>The GPS chip is the phone stand-in: its fixes (Phone.GiveLocation) reach the listeners.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        internal static LocationManager Instance { get; } = new LocationManager();

        LocationManager() { }

        /// <summary>
        /// The criteria and enabledOnly are ignored here: the list is always just gps, while
        /// Android returns the providers that match and, if asked, only enabled ones.
        /// </summary>
        public IList<string> GetProviders(Criteria criteria, bool enabledOnly) => new List<string> { GpsProvider };

        /// <summary>
        /// minTime, minDistance and the looper are ignored here: every fix reaches the listener on
        /// the main loop, while Android throttles by time and distance and calls back on the given
        /// looper.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener, Looper looper)
        {
            Phone.OnMain(() =>
            {
                if (!Phone.LocationListeners.Contains(listener))
                    Phone.LocationListeners.Add(listener);
            });
        }

        public void RemoveUpdates(ILocationListener listener) => Phone.OnMain(() => Phone.LocationListeners.Remove(listener));
    }
}

namespace Android.Media
{
    public enum AudioContentType
    {
        Unknown = 0,
        Speech = 1,
        Music = 2,
        Movie = 3,
        Sonification = 4,
    }

    public enum AudioUsageKind
    {
        Unknown = 0,
        Media = 1,
        Alarm = 4,
        Notification = 5,
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public AudioContentType ContentType { get; private set; }
        public AudioUsageKind Usage { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly AudioAttributes _attributes = new AudioAttributes();
            public Builder SetContentType(AudioContentType contentType) { _attributes.ContentType = contentType; return this; }
            public Builder SetUsage(AudioUsageKind usage) { _attributes.Usage = usage; return this; }
            public AudioAttributes Build() => _attributes;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _text;

        Uri(string text) { _text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => _text.IndexOf(':') is var i && i > 0 ? _text.Substring(0, i) : null;

        public string Authority
        {
            get
            {
                var start = _text.IndexOf("//", StringComparison.Ordinal);
                if (start < 0)
                    return null;
                start += 2;
                var end = _text.IndexOfAny(new[] { '/', '?', '#' }, start);
                return end < 0 ? _text.Substring(start) : _text.Substring(start, end - start);
            }
        }

        public override string ToString() => _text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        /// <summary>"Display over other apps" is granted when the phone lists SYSTEM_ALERT_WINDOW as granted.</summary>
        public static bool CanDrawOverlays(Context context) => Phone.GrantedPermissions.Contains(Manifest.Permission.SystemAlertWindow);
    }
}

namespace Android.Util
{
    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException() { }
        public AndroidException(string message) : base(message) { }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }

    public static class Log
    {
        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        static int Write(string level, string tag, string msg)
        {
            Console.WriteLine($"{level}/{tag}: {msg}");
            return msg?.Length ?? 0;
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string SystemAlertWindow = "android.permission.SYSTEM_ALERT_WINDOW";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    /// <summary>Framework resource ids (android.R).</summary>
    public static class Resource
    {
        public static class Color
        {
            public const int DarkerGray = 17170432;
            public const int White = 17170443;
        }
    }
}
