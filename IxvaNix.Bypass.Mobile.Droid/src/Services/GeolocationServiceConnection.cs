/*
 * Captures a GeolocationForegroundServiceBinder when a bind completes, marks it bound, and raises
 * ServiceConnected with the raw IBinder; on disconnect, the stored binder is marked unbound.
 */
using System;

using Android.Content;
using Android.Locations;
using Android.OS;

using IxvaNix.Bypass.Mobile.Droid.Helpers;

namespace IxvaNix.Bypass.Mobile.Droid.Services
{
    public class GeolocationServiceConnection : Java.Lang.Object, IServiceConnection
    {
        public GeolocationServiceConnection(GeolocationForegroundServiceBinder binder)
        {
            if (binder != null)
                Binder = binder;
        }
        public GeolocationForegroundServiceBinder Binder { get; set; }
        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // A binder of any other type is ignored: nothing is stored and no event is raised.
            if (!(service is GeolocationForegroundServiceBinder serviceBinder))
                return;

            Binder = serviceBinder;
            Binder.IsBound = true;

            // Raise event to notify activity of successful connection
            ServiceConnected?.Invoke(this, new ServiceConnectedEventArgs { Binder = service });
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            // This marks whichever binder the constructor or the last connection stored.
            Binder.IsBound = false;
        }

        public event EventHandler<ServiceConnectedEventArgs> ServiceConnected;
    }

    public class ServiceConnectedEventArgs : EventArgs
    {
        public IBinder Binder { get; set; }
    }
}
