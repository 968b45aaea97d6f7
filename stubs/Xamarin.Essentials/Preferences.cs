// Stands in for Xamarin.Essentials Preferences: string values kept in a JSON file in the app's
// data folder (shared_prefs/xamarinessentials.json), read and written on every call.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object Gate = new object();

        static string FilePath => Path.Combine(FileSystem.Folder("shared_prefs"), "xamarinessentials.json");

        /// <summary>
        /// Only string values are kept here, while Xamarin.Essentials Preferences also has Get and
        /// Set overloads for bool, int, long, double, float and DateTime.
        /// </summary>
        public static string Get(string key, string defaultValue)
        {
            lock (Gate)
                return Read().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (Gate)
            {
                var values = Read();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }

        static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }
    }
}
