// Stands in for Xam.Plugin.DeviceInfo: CrossDeviceInfo.Current answers from the Xamarin.Essentials
// stand-in's DeviceInfo and AppInfo (the app build is the version code there).
using System;
using Plugin.DeviceInfo.Abstractions;
using Essentials = Xamarin.Essentials;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Android,
        iOS,
        Unknown
    }

    public interface IDeviceInfo
    {
        Platform Platform { get; }

        string Version { get; }

        string Model { get; }

        string AppBuild { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        static readonly Lazy<IDeviceInfo> Implementation = new Lazy<IDeviceInfo>(() => new DeviceInfoImplementation());

        public static IDeviceInfo Current => Implementation.Value;

        sealed class DeviceInfoImplementation : IDeviceInfo
        {
            /// <summary>
            /// The plugin also names UWP and macOS; here any platform but Android and iOS gives
            /// Unknown.
            /// </summary>
            public Platform Platform =>
                Essentials.DeviceInfo.Platform == Essentials.DevicePlatform.Android ? Platform.Android
                : Essentials.DeviceInfo.Platform == Essentials.DevicePlatform.iOS ? Platform.iOS
                : Platform.Unknown;

            public string Version => Essentials.DeviceInfo.VersionString;

            public string Model => Essentials.DeviceInfo.Model;

            public string AppBuild => Essentials.AppInfo.BuildString;
        }
    }
}
