using System.Collections.Concurrent;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    /// <summary>
    /// Keeps objects in memory for the running process; the container hands out one shared instance.
    /// </summary>
    public class CacheService : ICacheService
    {
        private readonly ConcurrentDictionary<string, object> Cache = new ConcurrentDictionary<string, object>();

        public void SaveObject(string key, object value)
        {
            Cache[key] = value;
        }

        /// <summary>
        /// Returns null for a key that was never saved.
        /// </summary>
        public object GetObject(string key)
        {
            return Cache.TryGetValue(key, out var value) ? value : null;
        }
    }
}
