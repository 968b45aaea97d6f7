/*
 * Gives each model type its own offline SQLite table through the Azure Mobile Apps sync table. The
 * constructor opens the store, which sets _table for the read, save and pull methods. Pulls and
 * store (re)opening run under one static lock shared by every instance, whatever T is. A send-only
 * manager returns null from the list read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using Plugin.Connectivity;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Serilog;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    /// <summary>
    /// The semaphore lives in this non-generic base because a static field declared in the generic
    /// class would exist once per T, not once overall.
    /// </summary>
    public class OfflineSyncManager
    {
        protected static SemaphoreSlim DatabaseLock = new SemaphoreSlim(1, 1);
	}

    public class OfflineSyncManager<T> : OfflineSyncManager, IOfflineSyncManager<T>
        where T : BaseOfflineSyncModel
    {
        private MobileServiceClient _client;
        private readonly ISQLiteConnectionService _sqliteConnectionService = DependencyService.Get<ISQLiteConnectionService>();
        private bool SendOnly;
        private string QueryName;

        // Azure mobile service stuff
        private string _offlineStoreName;
        private MobileServiceSQLiteStore _store;
        private IMobileServiceSyncTable<T> _table;

        public OfflineSyncManager(string serviceBaseUrl, bool sendOnly = false, string queryName = null)
        {
            SendOnly = sendOnly;
            QueryName = queryName;

            HttpMessageHandler handler = HttpMessageHandlerFactory.Get(false);
            _client = new MobileServiceClient(serviceBaseUrl, handler);

            // One SQLite file per model type; a type named Vehicle uses "Vehicle.db".
            _offlineStoreName = $"{typeof(T).Name}.db";
     
            // The store is opened during construction so _table is set before the other members
            // are called.
            AsyncHelper.RunSync(InitializeMobileServiceClient);
        }

        public MobileServiceClient CurrentClient => _client;
 
        /// <summary>
        /// Null comes back both for a send-only manager and after a logged error. A pull happens
        /// only when syncItems is true and the device reports a connection; otherwise the local
        /// rows are returned as they stand.
        /// </summary>
        public async Task<IEnumerable<T>> GetAsync(bool syncItems = false)
        {
            if (SendOnly)
                return null;

            try
            {
                if (syncItems && CrossConnectivity.Current.IsConnected)
                    await SyncAsync();

                return new ObservableCollection<T>(await _table.ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                Log.Error(e, "Invalid sync operation");
            }
            catch (Exception e)
            {
                Log.Error(e, "Sync error");
            }
            return null;
        }

        /// <summary>
        /// Reads the local table without the lock, and exceptions reach the caller.
        /// </summary>
        public Task<T> GetAsync(string id)
        {
            return _table.LookupAsync(id);
        }

        public async Task SaveAsync(T item)
        {
            try
            {
                // A null Id marks an item that was never stored, so it is inserted; any other Id
                // is updated. Errors are logged, then rethrown.
                if (item.Id == null)
                    await _table.InsertAsync(item);
                else
                    await _table.UpdateAsync(item);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error saving item");
                throw;
            }
        }

        public async Task SyncAsync()
        {
            await DatabaseLock.WaitAsync();
            try
            {
                // QueryName is passed as the pull's query id. The lock keeps a pull from running
                // while OpenStore swaps the store and table.
                await _table.PullAsync(QueryName, _table.CreateQuery());
            }
            catch (Exception e)
            {
                Log.Error(e, "Error syncing items");
                throw;
            }
            finally
            {
                DatabaseLock.Release();
            }
        }
 
        public Task ResetLocalTables() => OpenStore(deleteTable: true);
  
        public Task InitializeMobileServiceClient() => OpenStore(deleteTable: false);

        /// <summary>
        /// Shared by reset and startup; deleteTable removes the SQLite file before a new store is
        /// built. The table must be defined before the sync context is initialized, and the sync
        /// table is fetched only afterwards, against the new context.
        /// </summary>
        private async Task OpenStore(bool deleteTable)
        {
            await DatabaseLock.WaitAsync();
            try
            {
                // The old store is disposed first so its SQLite file is released before it is
                // deleted or a new store opens the same name.
                _store?.Dispose();
                if (deleteTable)
                {
                    _sqliteConnectionService.DeleteSQLiteTable(_offlineStoreName);
                }
                _store = new MobileServiceSQLiteStore(_offlineStoreName);
                _store.DefineTable<T>();
             
                await _client.SyncContext.InitializeAsync(_store);
  
                _table = _client.GetSyncTable<T>();
            }
            finally
            {
                DatabaseLock.Release();
            }
        }
    }
}
