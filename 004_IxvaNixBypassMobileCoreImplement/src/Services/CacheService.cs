using System.Collections.Concurrent;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    /// <summary>
    /// Keeps objects in memory for the running process. The store is static, so every instance the
    /// container hands out sees the same entries.
    /// </summary>
    public class CacheService : ICacheService
    {
        private static readonly ConcurrentDictionary<string, object> Cache = new ConcurrentDictionary<string, object>();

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
