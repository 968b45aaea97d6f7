// Stands in for Xamarin.Essentials DeviceInfo and DevicePlatform: the phone runs Android; its
// model and OS version are the machine's until the phone stand-in sets them.
//
// Host API: DeviceInfo.SetDevice(model, versionString).
using System;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;

        DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => _name == other._name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public override string ToString() => _name ?? string.Empty;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Platform is fixed to Android here whatever the host runs, while Xamarin.Essentials
        /// reports the platform the app is actually running on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Model { get; private set; } = Environment.MachineName;

        public static string VersionString { get; private set; } = Environment.OSVersion.Version.ToString();

        public static void SetDevice(string model, string versionString)
        {
            Model = model;
            VersionString = versionString;
        }
    }
}
