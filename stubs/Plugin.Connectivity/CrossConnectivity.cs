// Stands in for Xam.Plugin.Connectivity: CrossConnectivity.Current over the same network state as
// Xamarin.Essentials Connectivity. Any network counts as connected, also one without Internet.
using System;
using Plugin.Connectivity.Abstractions;
using Essentials = Xamarin.Essentials;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(bool isConnected) => IsConnected = isConnected;

        public bool IsConnected { get; }
    }

    /// <summary>
    /// The plugin's interface also has ConnectionTypes, IsReachable and ConnectivityTypeChanged;
    /// this one lacks them.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }

        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly Lazy<IConnectivity> Implementation = new Lazy<IConnectivity>(() => new ConnectivityImplementation());

        public static IConnectivity Current => Implementation.Value;

        sealed class ConnectivityImplementation : IConnectivity
        {
            public ConnectivityImplementation()
            {
                Essentials.Connectivity.ConnectivityChanged += (sender, e) =>
                    ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(IsConnected));
            }

            public bool IsConnected => Essentials.Connectivity.NetworkAccess != Essentials.NetworkAccess.None
                                       && Essentials.Connectivity.NetworkAccess != Essentials.NetworkAccess.Unknown;

            public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
        }
    }
}
