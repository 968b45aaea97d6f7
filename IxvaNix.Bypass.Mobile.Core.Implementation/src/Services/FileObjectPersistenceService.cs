/*
 * Stores objects as JSON text files in a "jsonstorage" folder under the platform cache directory,
 * one file per key named key plus ".json". Save serializes with Json.NET and overwrites, Fetch
 * reads and deserializes, and Delete removes the file. All three build their path through
 * GetFilePath, which creates the folder on demand. Every failure is logged and swallowed, so
 * callers never see an exception from these methods.
 */
namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    using Newtonsoft.Json;
    using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
    using Serilog;
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Xamarin.Essentials;

    public class FileObjectPersistenceService : IFileObjectPersistenceService
    {
        /// <summary>
        /// Returns default(T) both when no file exists for the key and when reading or
        /// deserializing fails, so a caller cannot tell a missing entry from a failed read or from
        /// a stored default value.
        /// </summary>
        public async Task<T> Fetch<T>(string key)
        {
            try
            {
                var path = GetFilePath(key);

                if (File.Exists(path))
                {
                    using (var strm = File.OpenRead(path))
                    {
                        using (var rdr = new StreamReader(strm))
                        {
                            return JsonConvert.DeserializeObject<T>(await rdr.ReadToEndAsync());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error fetching file object with key {keyValue}", key);
            }

            return default;
        }

        public void Delete(string key)
        {
            try
            {
                var path = GetFilePath(key);

                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error deleting file object with key {keyValue}", key);
            }
        }

        public async Task Save<T>(string key, T obj)
        {
            try
            {
                var path = GetFilePath(key);

                // File.Create truncates any existing file, so a second Save with the same key
                // replaces the earlier content rather than appending to it.
                using (var strm = File.Create(path))
                {
                    using (var wrtr = new StreamWriter(strm))
                    {
                        var text = JsonConvert.SerializeObject(obj);

                        await wrtr.WriteAsync(text);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error saving file object with key {keyValue}", key);
            }
        }

        private string GetFilePath(string key)
        {
            return Path.Combine(GetDataDirectory(), $"{key}.json");
        }

        /// <summary>
        /// Runs on every path lookup, so the first Save works on a fresh install without a separate
        /// setup step.
        /// </summary>
        private string GetDataDirectory()
        {
            var path = Path.Combine(FileSystem.CacheDirectory, "jsonstorage");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }
    }
}
