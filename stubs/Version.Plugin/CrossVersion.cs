// Stands in for Xam.Plugin.Version: CrossVersion.Current.Version is the app's version name, as
// the Xamarin.Essentials stand-in's AppInfo.VersionString reads it.
using System;

namespace Version.Plugin
{
    public interface IVersion
    {
        string Version { get; }
    }

    public static class CrossVersion
    {
        static readonly Lazy<IVersion> Implementation = new Lazy<IVersion>(() => new VersionImplementation());

        public static IVersion Current => Implementation.Value;

        sealed class VersionImplementation : IVersion
        {
            public string Version => Xamarin.Essentials.AppInfo.VersionString;
        }
    }
}
