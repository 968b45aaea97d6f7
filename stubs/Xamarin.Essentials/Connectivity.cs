// Stands in for Xamarin.Essentials Connectivity: the phone's network access (stubs/Android's
// Phone.Online), Internet until the phone stand-in switches it.
//
// Host API: Connectivity.SetNetworkAccess(NetworkAccess) - raises ConnectivityChanged on a change.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => global::Android.Host.Phone.Online ? NetworkAccess.Internet : NetworkAccess.None;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (access == NetworkAccess)
                return;
            global::Android.Host.Phone.Online = access == NetworkAccess.Internet;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }
}
