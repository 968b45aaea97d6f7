/*
 * Stores per-user application settings as AppSetting rows in SQLite, keyed by username and setting
 * name. Save looks a row up with the exact-user Get, then updates it or inserts a new one, so
 * repeated saves of one user/name pair update a single row. Delete uses the same lookup. Rows
 * under the username "{ALLUSERS}" act as shared settings, and the list-returning Get includes them
 * for every user.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Models;
using SQLite;
using IxvaNix.Bypass.Mobile.Core.Helpers;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class AppSettingsRepository : IAppSettingsRepository
    {
        SQLiteAsyncConnection _connection;
        public AppSettingsRepository(ISQLiteConnectionService sqliteService)
        {
            _connection = sqliteService.GetAsyncConnection();
            // Runs synchronously so the AppSetting table exists before any method is called. This
            // is the only place the table is created, so after DropAppSettingsTable it comes back
            // only when a new instance is constructed.
            AsyncHelper.RunSync(() => _connection.CreateTableAsync<AppSetting>());
        }

        public async Task<int> Delete(string username, string settingName)
        {
            int result = 0;

            var prop = await Get(username, settingName);
            if (prop != null)
            {
                // The result is the row count reported by DeleteAsync, and 0 when no such setting
                // exists.
                result = await _connection.DeleteAsync(prop);
            }

            return result;
        }

        public async Task<int> DeleteAll(string username)
        {
            int result = 0;

            // Only this user's own rows: Get(username) would also return the "{ALLUSERS}" rows.
            // The return value is the total number of rows deleted.
            var props = await _connection.Table<AppSetting>().Where(x => x.Username.Equals(username)).ToListAsync();
            if (props?.Count > 0)
            {
                foreach (AppSetting prop in props)
                {
                    result += await _connection.DeleteAsync(prop);
                }
            }

            return result;
        }

        public async Task<List<AppSetting>> Get(string username)
        {
            return await _connection
                .Table<AppSetting>()
                .Where(x => x.Username.Equals(username) || x.Username.Equals("{ALLUSERS}"))
                .ToListAsync();
        }

        public async Task<AppSetting> Get(string username, string settingName)
        {
            return await _connection
                .Table<AppSetting>()
                .Where(x => x.Username.Equals(username) && x.Name.Equals(settingName))
                .FirstOrDefaultAsync();
        }

        public async Task<int> Save(string username, string settingName, string settingValue)
        {
            int result = 0;

            var prop = await Get(username, settingName);
            if (prop == null)
            {
                prop = new AppSetting
                {
                    Username = username,
                    Name = settingName,
                    Value = settingValue
                };

                result = await _connection.InsertAsync(prop);
            }
            else
            {
                prop.Value = settingValue;
                result = await _connection.UpdateAsync(prop);
            }

            return result;
        }

        public async Task DropAppSettingsTable()
        {
            await _connection.DropTableAsync<AppSetting>();
        }
    }
}
