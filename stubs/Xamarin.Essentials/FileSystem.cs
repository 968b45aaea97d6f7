// Stands in for Xamarin.Essentials FileSystem: the app's private folders. They live under the
// folder in the environment variable IXVANIX_DATA (default: IxvaNix.Bypass.Mobile under the
// user's local application data): AppDataDirectory is Documents there, the folder that
// Environment.SpecialFolder.Personal also is under the Android stand-in (on Android both are the
// app's files folder); CacheDirectory is cache there.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Folder("Documents");

        public static string CacheDirectory => Folder("cache");

        internal static string Folder(string name)
        {
            var root = Environment.GetEnvironmentVariable("IXVANIX_DATA");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "IxvaNix.Bypass.Mobile");
            return Directory.CreateDirectory(Path.Combine(root, name)).FullName;
        }
    }
}
