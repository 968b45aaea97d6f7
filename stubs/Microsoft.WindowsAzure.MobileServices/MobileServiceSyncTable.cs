// Stands in for Microsoft.Azure.Mobile.Client: the offline sync context and sync tables. A table
// reads and writes the local store; a pull asks the backend for the whole table
// (GET {mobileAppUri}tables/{TypeName}, a JSON array) and stores each row by its Id, replacing the
// local one. Local changes are not pushed (the app never pushes).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Newtonsoft.Json;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public interface IMobileServiceSyncTable<T>
    {
        Task PullAsync(string queryId, IMobileServiceTableQuery<T> query);

        Task<IEnumerable<T>> ToEnumerableAsync();

        Task<T> LookupAsync(string id);

        Task InsertAsync(T instance);

        Task UpdateAsync(T instance);

        IMobileServiceTableQuery<T> CreateQuery();
    }

    public class MobileServiceSyncContext
    {
        internal MobileServiceSQLiteStore Store { get; private set; }

        public async Task InitializeAsync(MobileServiceSQLiteStore store)
        {
            await store.InitializeAsync();
            Store = store;
        }
    }

    internal class MobileServiceSyncTable<T> : IMobileServiceSyncTable<T>, IMobileServiceTableQuery<T>
    {
        readonly MobileServiceClient _client;
        readonly MobileServiceSQLiteStore _store;

        public MobileServiceSyncTable(MobileServiceClient client, MobileServiceSQLiteStore store)
        {
            _client = client;
            _store = store;
        }

        public async Task PullAsync(string queryId, IMobileServiceTableQuery<T> query)
        {
            var uri = new Uri(_client.MobileAppUri, "tables/" + typeof(T).Name);
            var response = await _client.HttpClient.GetAsync(uri);
            var body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                throw new MobileServiceInvalidOperationException($"GET {uri} answered {(int)response.StatusCode} {response.ReasonPhrase}: {body}");

            var rows = JsonConvert.DeserializeObject<List<T>>(body) ?? new List<T>();
            await _store.UpsertAsync<T>(rows);
        }

        public Task<IEnumerable<T>> ToEnumerableAsync() => _store.ReadAsync<T>();

        public Task<T> LookupAsync(string id) => _store.LookupAsync<T>(id);

        public Task InsertAsync(T instance) => _store.InsertAsync(instance);

        public Task UpdateAsync(T instance) => _store.UpdateAsync(instance);

        public IMobileServiceTableQuery<T> CreateQuery() => this;
    }
}
