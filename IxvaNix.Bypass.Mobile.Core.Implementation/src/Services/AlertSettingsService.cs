/*
 * Builds the alert configuration the app acts on by merging admin settings with the user's locally
 * saved choices. When online, Refresh pulls admin settings from the API, overlays the locally
 * saved push preference, stores the result and rebuilds the cached DerivedAlertConfig. Get derives
 * that config once, from the stored settings or from a generated default with every category
 * enabled, and then keeps returning the same instance. The query and save methods all go through
 * Get and change that cached instance in place. The save methods also persist the user's choice
 * through the app settings service, where Get reads it back on the next rebuild.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Plugin.Connectivity;
using System.Text.Json;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class AlertSettingsService : IAlertSettingsService
    {
        IAlertSettingsRepository _alertSettingsRepository;
        IFileObjectPersistenceService _storageService;
        IOfflineSyncManager<AlertTypeSync> _alertTypeSyncService;
        IAppSettingsService _appSettingsService;
        /// <summary>
        /// Null until Get first runs and reset by Refresh. The save methods change this object
        /// directly.
        /// </summary>
        private DerivedAlertConfig _derivedConfig = null;

        public AlertSettingsService(IAlertSettingsRepository alertSettingRepo, IFileObjectPersistenceService storageService, IOfflineSyncManager<AlertTypeSync> alertTypeSyncService, IAppSettingsService appSettingsService)
        {
            _alertSettingsRepository = alertSettingRepo;
            _storageService = storageService;
            _alertTypeSyncService = alertTypeSyncService;
            _appSettingsService = appSettingsService;
        }

        /// <summary>
        /// Fetch alert settings from API and cache locally
        /// </summary>
        public async Task Refresh(int accountNumber)
        {
            // When offline it returns at once, leaving the stored settings and the cache
            // unchanged.
            if (!CrossConnectivity.Current.IsConnected)
                return;

            try
            {
                var alertSetting = await _alertSettingsRepository.GetAsync(accountNumber);
                Log.Debug("Alert settings retrieved from API for account {accountNumber} with value {value}", accountNumber, JsonSerializer.Serialize(alertSetting));

                // The locally saved push preference replaces the API value before saving.
                alertSetting = await GetAlertPushNotificationSetting(alertSetting);

                await _storageService.Save("AlertSettings", alertSetting);

                // The cache is cleared first, so Get rebuilds it from the settings just saved.
                _derivedConfig = null;
                _derivedConfig = await Get();
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers cannot tell a failed refresh
                // from a successful one.
                Log.Error(ex, "Error refreshing alert settings");
            }
        }

        /// <summary>
        /// A merger of the Alert Settings and the App Settings (users changes local settings)
        /// </summary>
        public async Task<DerivedAlertConfig> Get()
        {            
            if (_derivedConfig != null)
                return _derivedConfig;

            // When nothing is stored, a default built from the synced alert types is used. It is
            // not saved.
            var adminConf = await _storageService.Fetch<AlertConfig>("AlertSettings") ?? await GenerateAlertConfig();

            var derivedConf = new DerivedAlertConfig();
            derivedConf.PushNotificationsEnabled = adminConf.AlertPushNotificationStatus;

            // A suppressed feature overrides everything: alerts are off and the user cannot turn
            // them on.
            if (adminConf.FeatureStatus == AlertFeatureStatus.Suppressed)
            {
                derivedConf.CanUserDisable = false;
                derivedConf.FeatureEnabled = false;
                derivedConf.DisabledByAdmin = true;
            }
            else
            {
                // The user's EnableAllAlerts choice, default true, counts only when no category is
                // admin-forced. If any category is Mandatory or Suppressed, the feature is forced
                // on.
                if (DetermineIfUserCanEdit(adminConf))
                {
                    derivedConf.CanUserDisable = true;
                    derivedConf.DisabledByAdmin = false;
                    derivedConf.FeatureEnabled = await GetAppSettingOrDefault("EnableAllAlerts", true);
                }
                else {
                    derivedConf.CanUserDisable = false;
                    derivedConf.DisabledByAdmin = false;
                    derivedConf.FeatureEnabled = true;
                }
            }

            // account for any sub settings (individual categories)
            var dirSettings = derivedConf.DerivedAlertSettings = new Dictionary<string, DerivedAlertSetting>();
            foreach (var setting in adminConf.Settings)
            {
                var derSetting = dirSettings[setting.Key] = new DerivedAlertSetting();
                derSetting.Category = setting.Key;

                // Admin Suppressed and Mandatory fix a category off or on and mark it admin-owned.
                // Any other status uses the user's value saved under the category name and falls
                // back to whether the admin status is Enabled, so a saved "False" turns off an
                // admin-Enabled category.
                if (setting.Value == AlertSettingStatus.Suppressed)
                {
                    derSetting.AdminSetting = true;
                    derSetting.Enabled = false;
                }
                else if (setting.Value == AlertSettingStatus.Mandatory)
                {
                    derSetting.AdminSetting = true;
                    derSetting.Enabled = true;
                }
                else
                {
                    derSetting.AdminSetting = false;
                    var appSettingOrDefault = await GetAppSettingOrDefault(setting.Key, null);
                    derSetting.Enabled = appSettingOrDefault ?? (setting.Value == AlertSettingStatus.Enabled);
                }
            }

            // Cached, so later calls and the save methods that change it share one instance until
            // Refresh.
            return _derivedConfig = derivedConf;
        }

        public async Task<bool> IsCategoryEnabled(string categoryName)
        {
            var settings = await Get();
            if (!settings.FeatureEnabled)
                return false;

            // Direction-less work zones follow the work-zone setting, as on the settings screen.
            if (categoryName == AppConstants.Settings.AlertTypeCategoryDirectionLessWorkZone)
                categoryName = AppConstants.Settings.AlertTypeCategoryWorkZone;

            // A category missing from the settings counts as enabled, provided the feature itself
            // is on.
            if (!settings.DerivedAlertSettings.ContainsKey(categoryName))
                return true;

            return settings.DerivedAlertSettings[categoryName].Enabled;
        }

        public async Task<bool> IsFeatureEnabled()
        {
            var settings = await Get();
            return settings.FeatureEnabled;
        }

        public async Task SaveUserCategoryPreference(string categoryName, bool enabled)
        {
            var globalSettings = await Get();
            if (globalSettings == null) return;

            // A missing category is added as user-owned so that its first preference can be
            // recorded.
            if (!globalSettings.DerivedAlertSettings.ContainsKey(categoryName))
                globalSettings.DerivedAlertSettings[categoryName] = new DerivedAlertSetting
                {
                    AdminSetting = false,
                    Category = categoryName
                };

            var settings = globalSettings.DerivedAlertSettings[categoryName];
            // Admin-owned categories ignore the request without notice. The value is saved as
            // "True" or "False", which Get parses back by category name.
            if (!settings.AdminSetting)
            {
                settings.Enabled = enabled;
                await _appSettingsService.SaveGlobalSetting(categoryName, enabled.ToString());
            }
        }

        public async Task SaveUserFeaturePreference(bool enabled)
        {
            var globalSettings = await Get();
            if (globalSettings == null) return;

            // Ignored when the admin settings do not let the user disable the feature.
            if (globalSettings.CanUserDisable)
            {
                globalSettings.FeatureEnabled = enabled;
                await _appSettingsService.SaveGlobalSetting("EnableAllAlerts", enabled.ToString());
            }
        }

        public async Task SaveUserPushNotifPreference(bool enabled)
        {
            var globalSettings = await Get();
            if (globalSettings == null) return;

            // Saved under EnableAlertPushNotif, which the next Refresh applies over the API value.
            globalSettings.PushNotificationsEnabled = enabled;
            await _appSettingsService.SaveGlobalSetting("EnableAlertPushNotif", enabled.ToString());
        }

        // if any alert status is mandatory or suppressed then the user can't change their settings
        private bool DetermineIfUserCanEdit(AlertConfig alertConfig)
        {
            // An empty settings map lets the user edit.
            return !alertConfig.Settings.Values.Any(a => a == AlertSettingStatus.Mandatory || a == AlertSettingStatus.Suppressed);
        }

        private async Task<AlertConfig> GenerateAlertConfig()
        {
            var alertConfig = new AlertConfig()
            {
                FeatureStatus = AlertFeatureStatus.Default,
                Settings = new Dictionary<string, AlertSettingStatus>(),
                AlertPushNotificationStatus = true
            };

            var alertTypes = await _alertTypeSyncService.GetAsync(false);
            // Each synced category is added once as Enabled. Repeats are skipped because Add would
            // throw on a duplicate key.
            foreach (var category in alertTypes)
                if (!alertConfig.Settings.ContainsKey(category.Category))
                    alertConfig.Settings.Add(category.Category, AlertSettingStatus.Enabled);

            return alertConfig;
        }

        /// <summary>
        /// Used with a bool default. bool.TryParse accepts "True" or "false" in any case, and a
        /// missing setting or unparsable text returns the default.
        /// </summary>
        private async Task<bool> GetAppSettingOrDefault(string settingName, bool defaultValue)
        {
            var globalSetting = (await _appSettingsService.GetGlobalSetting(settingName))?.Value;

            return bool.TryParse(globalSetting, out bool val)
                ? val
                : defaultValue;
        }

        /// <summary>
        /// The nullable overload lets Get pass null and so tell a setting that was never saved
        /// apart from a saved false.
        /// </summary>
        private async Task<bool?> GetAppSettingOrDefault(string settingName, bool? defaultValue)
        {
            var globalSetting = (await _appSettingsService.GetGlobalSetting(settingName))?.Value;

            return bool.TryParse(globalSetting, out bool val)
                ? val
                : defaultValue;
        }

        /// <summary>
        /// Get global setting for push notifications. Decides the state of the push notification toggle.
        /// </summary>
        private async Task<AlertSetting> GetAlertPushNotificationSetting(AlertSetting setting)
        {
            // Changes the passed object in place and returns it.
            var appSetting = (await _appSettingsService.GetGlobalSetting("EnableAlertPushNotif"))?.Value;

            if(appSetting != null)
            {
                if (bool.TryParse(appSetting, out bool pushNotificationValue))
                {
                    setting.AlertPushNotificationStatus = pushNotificationValue;

                    return setting;
                }
            }

            // A missing or unparsable local value turns push notifications on, whatever the API
            // sent.
            setting.AlertPushNotificationStatus = true;

            return setting;
        }
    }
}
