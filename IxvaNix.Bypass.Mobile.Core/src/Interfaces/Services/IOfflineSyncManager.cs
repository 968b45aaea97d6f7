/*
 * Generic offline store for T: read all items with an optional sync flag, read one by id, save,
 * sync, and reset the local tables.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IOfflineSyncManager<T>
    {
        Task<IEnumerable<T>> GetAsync(bool syncItems = false);

        Task<T> GetAsync(string id);

        Task SaveAsync(T item);

        Task SyncAsync();

        Task ResetLocalTables();
    }
}
