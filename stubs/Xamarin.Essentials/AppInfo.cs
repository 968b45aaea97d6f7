// Stands in for Xamarin.Essentials AppInfo: the app's version is that of the Android head
// assembly (IxvaNix.Bypass.Mobile.Droid) when loaded, else of the entry assembly; an assembly
// version Major.Minor.Build reads as version name "Major.Minor" and build (version code) "Build".
// The settings screen is another app, so opening it prints one line.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString
        {
            get
            {
                var version = AppVersion();
                return $"{version.Major}.{version.Minor}";
            }
        }

        public static string BuildString => Math.Max(AppVersion().Build, 0).ToString();

        public static void ShowSettingsUI()
        {
            Console.WriteLine("[settings] open app settings");
        }

        static Version AppVersion()
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "IxvaNix.Bypass.Mobile.Droid")
                           ?? Assembly.GetEntryAssembly();
            return assembly?.GetName().Version ?? new Version(0, 0);
        }
    }
}
