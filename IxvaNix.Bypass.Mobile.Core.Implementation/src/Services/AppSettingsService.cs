/*
 * Reads and writes per-user and global app settings through a repository, with a process-wide
 * in-memory cache in front of single-setting reads. Global settings are ordinary user settings
 * stored under the username "{ALLUSERS}", so they share the cache and its key scheme. Single reads
 * fill the cache on a miss, saves write the cache before the repository, and deletes evict from
 * the cache before calling it. List reads go straight to the repository. A successful save also
 * broadcasts the new setting over MessagingCenter.
 */
using Serilog;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class AppSettingsService : IAppSettingsService
    {

        /// <summary>
        /// The cache is static, so every instance shares it. Keys are "username_settingName".
        /// Writes go through _syncLock, and so do cache lookups in GetUserSetting.
        /// </summary>
        private static Dictionary<string, AppSetting> _appSettingsCache = new Dictionary<string, AppSetting>();
        private static object _syncLock = new object();

        private IAppSettingsRepository _appSettingsRepository;
        public AppSettingsService(IAppSettingsRepository appSettingsRepository)
        {
            _appSettingsRepository = appSettingsRepository;
            // The static initializer already creates the cache, so this only replaces it if it was
            // set to null.
            if (_appSettingsCache == null)
            {
                _appSettingsCache = new Dictionary<string, AppSetting>();
            }
        }

        public async Task<bool> Delete(string settingName, string username)
        {
            var key = username + "_" + settingName;
            // The check outside the lock avoids locking when nothing is cached, and it is repeated
            // inside because another thread may remove the key in between.
            if (_appSettingsCache.ContainsKey(key))
            {
                lock (_syncLock)
                {
                    if (_appSettingsCache.ContainsKey(key))
                    {
                        _appSettingsCache.Remove(key);
                    }
                }
            }
            var result = await _appSettingsRepository.Delete(username, settingName);
            // True only when the repository reports exactly 1, and the cache entry is evicted
            // either way.
            return result.Equals(1);
        }

        public async Task<int> DeleteAll(string username)
        {
            try
            {
                lock (_syncLock)
                {
                    // This matches any key that contains the username text anywhere, not only as a
                    // prefix. ToList copies the matches so that entries can be removed while
                    // iterating.
                    foreach (var kv in _appSettingsCache.Where(kv => kv.Key.Contains(username)).ToList())
                    {
                        _appSettingsCache.Remove(kv.Key);
                    }
                }
                return await _appSettingsRepository.DeleteAll(username);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error deleting all app settings for user {username}", username);
            }
            // Reached only after an exception, so 0 covers both a failure and nothing being
            // deleted.
            return 0;
        }

        public Task<AppSetting> GetGlobalSetting(string settingName) => GetUserSetting(settingName, "{ALLUSERS}");

        public async Task<List<AppSetting>> GetGlobalSettings() => await _appSettingsRepository.Get("{ALLUSERS}");

        public async Task<AppSetting> GetUserSetting(string settingName, string username)
        {
            var key = username + "_" + settingName;
            lock (_syncLock)
            {
                if (_appSettingsCache.ContainsKey(key))
                {
                    return _appSettingsCache[key];
                }
            }
            // A miss caches whatever the repository returns, including null, so later reads of
            // that key return it without calling the repository.
            var setting = await _appSettingsRepository.Get(username, settingName);
            AddOrUpdateCache(key, setting);
            return setting;
        }

        public async Task<List<AppSetting>> GetUserSettings(string username) => await _appSettingsRepository.Get(username);

        public Task<bool> SaveGlobalSetting(string settingName, string settingValue) => SaveUserSetting(settingName, settingValue, "{ALLUSERS}");

        public async Task<bool> SaveUserSetting(string settingName, string settingValue, string username)
        {
            try
            {
                var temp = new AppSetting()
                {
                    Username = username,
                    Name = settingName,
                    Value = settingValue
                };
                // The cache is updated before the save, so it keeps the new value even if the save
                // returns something other than 1 or throws.
                AddOrUpdateCache(username + "_" + settingName, temp);
                Log.Debug("Saving app setting {settingName} for user {username} to value {settingValue}", settingName, username, settingValue ?? "Null");
                var result = await _appSettingsRepository.Save(username, settingName, settingValue);
                if (result.Equals(1))
                {
                    // Subscribers to APP_SETTINGS_TOGGLED receive the same AppSetting object that
                    // was placed in the cache.
                    MessagingCenter.Send(MessagingCenter.Instance, "APP_SETTINGS_TOGGLED", temp);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error saving app setting {settingName} for user {username}", settingName, username);
            }
            return false;

        }

        public async Task DropAppSettings()
        {
            lock (_syncLock)
            {
                // Clearing first means no later read can return a cached value for the dropped
                // table.
                _appSettingsCache.Clear();
            }
            await _appSettingsRepository.DropAppSettingsTable();
        }

        private void AddOrUpdateCache(string key, AppSetting value)
        {
            lock (_syncLock)
            {
                _appSettingsCache[key] = value;
            }
        }
    }
}
