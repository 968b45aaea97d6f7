// Stands in for Microsoft.Azure.Mobile.Client.SQLiteStore: the local store of the offline sync, a
// SQLite file (sqlite-net) with one table per defined type, keyed by its Id property. A file name
// without a folder is in the app's data folder (Xamarin.Essentials FileSystem.AppDataDirectory).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    public class MobileServiceSQLiteStore : IDisposable
    {
        readonly string _path;
        readonly List<Type> _types = new List<Type>();
        readonly object _gate = new object();
        SQLiteConnection _connection;

        public MobileServiceSQLiteStore(string fileName)
        {
            _path = Path.IsPathRooted(fileName)
                ? fileName
                : Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, fileName);
        }

        public void DefineTable<T>()
        {
            // Unlike the Azure store, which throws when a table is defined after initialization,
            // this stub accepts it, but that table is never created.
            _types.Add(typeof(T));
        }

        internal Task InitializeAsync() => Run(() =>
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            _connection = new SQLiteConnection(_path);
            foreach (var type in _types)
                _connection.CreateTable(type, CreateFlags.ImplicitPK);
            return true;
        });

        internal Task<IEnumerable<T>> ReadAsync<T>() => Run<IEnumerable<T>>(() =>
        {
            var map = Map<T>();
            return _connection.Query(map, $"select * from \"{map.TableName}\"").Cast<T>().ToList();
        });

        internal Task<T> LookupAsync<T>(string id) => Run(() => (T)_connection.Find(id, Map<T>()));

        internal Task InsertAsync<T>(T item) => Run(() =>
        {
            var pk = Map<T>().PK;
            if (pk.GetValue(item) == null)
                pk.SetValue(item, Guid.NewGuid().ToString());
            return _connection.Insert(item, typeof(T));
        });

        internal Task UpdateAsync<T>(T item) => Run(() =>
        {
            if (_connection.Update(item, typeof(T)) == 0)
                throw new InvalidOperationException($"No {typeof(T).Name} with Id {Map<T>().PK.GetValue(item)} in the local store.");
            return true;
        });

        internal Task UpsertAsync<T>(IEnumerable<T> items) => Run(() =>
        {
            _connection.RunInTransaction(() =>
            {
                foreach (var item in items)
                    _connection.InsertOrReplace(item, typeof(T));
            });
            return true;
        });

        public void Dispose()
        {
            lock (_gate)
            {
                _connection?.Dispose();
                _connection = null;
            }
        }

        TableMapping Map<T>() => _connection.GetMapping(typeof(T), CreateFlags.ImplicitPK);

        Task<TResult> Run<TResult>(Func<TResult> work) => Task.Run(() =>
        {
            lock (_gate)
                return work();
        });
    }
}
