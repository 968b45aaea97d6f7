// Stands in for Xamarin.Essentials FileSystem: the app's private folders. They live in the phone's
// app data folder (Android.Host.Phone.DataDirectory: IXVANIX_DATA, else a temp folder):
// AppDataDirectory is Documents there, the folder that
// Environment.SpecialFolder.Personal also is under the Android stand-in (on Android both are the
// app's files folder); CacheDirectory is cache there.
using System.IO;
using Android.Host;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Folder("Documents");

        public static string CacheDirectory => Folder("cache");

        internal static string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Phone.DataDirectory, name)).FullName;
        }
    }
}
