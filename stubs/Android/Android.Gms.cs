// Stands in for the Android platform: Google Play services (Android.Gms.Common availability, the fused
// location provider, Gms tasks and their await extension). Location callbacks get the fixes the phone
// stand-in is given (Android.Host.Phone.GiveLocation), on the main loop.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Host;
using Android.Locations;
using Android.OS;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        GoogleApiAvailability() { }

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) =>
            Phone.PlayServicesAvailable ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
    }
}

namespace Android.Gms.Tasks
{
    /// <summary>A Play services task: a .NET task of a Java object.</summary>
    public class Task : Java.Lang.Object
    {
        internal Task(System.Threading.Tasks.Task<Java.Lang.Object> task) { AsTask = task; }
        internal System.Threading.Tasks.Task<Java.Lang.Object> AsTask { get; }
        internal static Task FromResult(Java.Lang.Object result) => new Task(System.Threading.Tasks.Task.FromResult(result));
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => task.AsTask.GetAwaiter();
    }
}

namespace Android.Gms.Location
{
    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();
    }

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        public const int PriorityBalancedPowerAccuracy = 102;

        public int Priority { get; private set; } = PriorityBalancedPowerAccuracy;
        public long Interval { get; private set; }
        public long FastestInterval { get; private set; }

        public LocationRequest SetPriority(int priority) { Priority = priority; return this; }
        public LocationRequest SetInterval(long millis) { Interval = millis; return this; }
        public LocationRequest SetFastestInterval(long millis) { FastestInterval = millis; return this; }
    }

    public class LocationResult : Java.Lang.Object
    {
        public LocationResult(IEnumerable<Android.Locations.Location> locations) { Locations = locations.ToList(); }
        public IList<Android.Locations.Location> Locations { get; }
    }

    public class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationResult(LocationResult result) { }
    }

    public class FusedLocationProviderClient : Java.Lang.Object
    {
        internal FusedLocationProviderClient() { }

        /// <summary>
        /// The request's priority and intervals and the looper are ignored here: every fix the
        /// phone is given reaches the callback on the main loop, while Play services spaces updates
        /// by the request and calls back on the given looper.
        /// </summary>
        public System.Threading.Tasks.Task RequestLocationUpdatesAsync(LocationRequest request, LocationCallback callback, Looper looper)
        {
            Phone.OnMain(() =>
            {
                if (!Phone.FusedCallbacks.Contains(callback))
                    Phone.FusedCallbacks.Add(callback);
            });
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public Android.Gms.Tasks.Task RemoveLocationUpdates(LocationCallback callback)
        {
            Phone.OnMain(() => Phone.FusedCallbacks.Remove(callback));
            return Android.Gms.Tasks.Task.FromResult(null);
        }
    }
}
