/*
 * Removes a key and returns its value, or default when the key is absent or five TryRemove
 * attempts all fail. GeofenceManager treats a non-null result as proof that the fence existed.
 */
using System.Collections.Concurrent;

namespace IxvaNix.Common.Geofencing.Helpers
{
    public class ConcurrencyHelper
    {
        public static TType SafeRemoveConcurrentDictionary<TKey, TType>(ConcurrentDictionary<TKey, TType> target, TKey key)
        {
            if (target.ContainsKey(key))
            {
                TType removedFence = default;
                for (int i = 0; i < 5; i++)
                {
                    if (target.TryRemove(key, out removedFence))
                    {
                        return removedFence;
                    }
                }
            }
            return default;
        }
    }
}
