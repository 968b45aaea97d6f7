/*
 * Backs the alert management page, loading the user's alert configuration and saving each toggle
 * the user changes. Each time the view appears, it fetches alert types and the current
 * configuration, fills the bindable flags and the per-category AlertTypeSettings list, and records
 * every loaded value in _oldSettingsDictionary. The three commands created in Init compare the
 * bound value with that cached value and call the alert settings service only when they differ,
 * updating the cache so the same value is not saved twice. The toggles depend on ViewIsAppearing
 * having run first, because their comparisons read cache keys that it adds.
 */
using IxvaNix.Bypass.Mobile.Core;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.ComponentModel;
using IxvaNix.Bypass.Mobile.Core.Generic;
using System.Collections.ObjectModel;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class AlertSettingsPageModel : BasePageModel
    {
        private bool _enableAllAlerts;

        public bool EnableAllAlerts
        {
            get => _enableAllAlerts;
            set
            {
                if (_enableAllAlerts == value) return;

                _enableAllAlerts = value;
                RaisePropertyChanged("EnableAllAlerts");
            }
        }

        private bool _displayAdminMsgforAlerts;

        /// <summary>
        /// Backed by _displayAdminMsgforAlerts and filled from the configuration's DisabledByAdmin
        /// flag on each appearance.
        /// </summary>
        public bool DisabledByAdmin
        {
            get => _displayAdminMsgforAlerts;
            set
            {
                if (_displayAdminMsgforAlerts == value) return;

                _displayAdminMsgforAlerts = value;
                RaisePropertyChanged("DisabledByAdmin");
            }
        }

        private bool _featureEnabled;

        public bool FeatureEnabled
        {
            get => _featureEnabled;
            set
            {
                if (_featureEnabled == value) return;

                _featureEnabled = value;
                RaisePropertyChanged("FeatureEnabled");
            }
        }

        private bool _pushNotifEnabled;

        public bool PushNotifEnabled
        {
            get => _pushNotifEnabled;
            set
            {
                if (_pushNotifEnabled == value) return;

                _pushNotifEnabled = value;
                RaisePropertyChanged("PushNotifEnabled");
            }
        }

        private bool _canUserDisable;

        public bool CanUserDisable
        {
            get => _canUserDisable;
            set
            {
                if (_canUserDisable == value) return;

                _canUserDisable = value;
                RaisePropertyChanged("CanUserDisable");
            }
        }

        private bool _displayToggle;

        /// <summary>
        /// Set to true in Init; nothing else here changes it.
        /// </summary>
        public bool DisplayToggle
        {
            get => _displayToggle;
            set
            {
                if (_displayToggle == value) return;

                _displayToggle = value;
                RaisePropertyChanged("DisplayToggle");
            }
        }     
        
        private bool _showMsgForAdminSettings;

        /// <summary>
        /// True after loading when at least one listed category has AdminSetting set; reset to
        /// false at the start of each load.
        /// </summary>
        public bool ShowMsgForAdminSettings
        {
            get => _showMsgForAdminSettings;
            set
            {
                if (_showMsgForAdminSettings == value) return;

                _showMsgForAdminSettings = value;
                RaisePropertyChanged("ShowMsgForAdminSettings");
            }
        }

        private string _enableAllLabel;

        public string EnableAllLabel
        {
            get => _enableAllLabel;
            set
            {
                if (string.Equals(_enableAllLabel, value, StringComparison.Ordinal)) return;

                _enableAllLabel = value;
                RaisePropertyChanged("EnableAllLabel");
            }
        }

        private ICommand _toggleAllAlertsCommand;

        public ICommand ToggleAllAlertsCommand
        {
            get => _toggleAllAlertsCommand;
            set
            {
                if (Equals(_toggleAllAlertsCommand, value)) return;

                _toggleAllAlertsCommand = value;
                RaisePropertyChanged("ToggleAllAlertsCommand");
            }
        }

        private ICommand _toggleSwitchCommand;

        public ICommand ToggleSwitchCommand
        {
            get => _toggleSwitchCommand;
            set
            {
                if (Equals(_toggleSwitchCommand, value)) return;

                _toggleSwitchCommand = value;
                RaisePropertyChanged("ToggleSwitchCommand");
            }
        }

        private ICommand _togglePushNotificationCommand;

        public ICommand TogglePushNotificationCommand
        {
            get => _togglePushNotificationCommand;
            set
            {
                if (Equals(_togglePushNotificationCommand, value)) return;

                _togglePushNotificationCommand = value;
                RaisePropertyChanged("TogglePushNotificationCommand");
            }
        }

        private ObservableCollection<AlertTypeSetting> _alertTypeSettings;

        public ObservableCollection<AlertTypeSetting> AlertTypeSettings
        {
            get => _alertTypeSettings;
            // The setter is private; the list instance is created once in the constructor and then
            // cleared and refilled on each appearance, so bindings keep the same collection.
            private set
            {
                if (Equals(AlertTypeSettings, value)) return;

                _alertTypeSettings = value;
                RaisePropertyChanged("AlertTypeSettings");
            }
        }

        private readonly IAppSettingsService _settingsService;
        private readonly IOfflineSyncManager<AlertTypeSync> _alertTypeSyncService;
        private readonly IAlertSettingsService _alertSettingsService;
        /// <summary>
        /// Cache of last known saved values keyed by "FeatureEnabled", "EnableAlertPushNotif" or a
        /// category key; the toggles compare against it to decide whether to save. Being a field,
        /// it survives between appearances of the view.
        /// </summary>
        private Dictionary<string, bool> _oldSettingsDictionary = new Dictionary<string, bool>();
        /// <summary>
        /// Alert types from the offline sync manager, read only to look up category descriptions
        /// when the list is built.
        /// </summary>
        public IEnumerable<AlertTypeSync> _alertTypes;

        public AlertSettingsPageModel(ICoreServices coreServices, INotificationScheduler notificatonScheduler,
            IAppSettingsService settingsService, 
            IOfflineSyncManager<AlertTypeSync> alertTypeSyncService,
            IAlertSettingsService alertSettingService) : base(coreServices, notificatonScheduler)
        {
            Title = "Alerts Management";
            _settingsService = settingsService;
            _alertTypeSyncService = alertTypeSyncService;
            _alertSettingsService = alertSettingService;

            AlertTypeSettings = new ObservableCollection<AlertTypeSetting>();
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // Commands are built in Init, so they are null until Init runs; the awaited methods
            // catch and log their own save failures.
            ToggleAllAlertsCommand = new Command(async () =>
            {
                await ToggleAllAlerts();
            });

            // The command parameter is expected to be the AlertTypeSetting of the toggled row.
            ToggleSwitchCommand = new Command(async (obj) =>
            {
                await ToggleSwitches(obj);
            });

            TogglePushNotificationCommand = new Command(async (obj) =>
            {
               await TogglePushNotification();
            });

            DisplayToggle = true;

            _oldSettingsDictionary = _oldSettingsDictionary ?? new Dictionary<string, bool>();
        }

        private async Task ToggleAllAlerts()
        {
            // The first call with an empty cache only records the current FeatureEnabled value and
            // saves nothing; later calls save only when the value differs from the cached one.
            if(_oldSettingsDictionary.Count == 0)
            {
                _oldSettingsDictionary.Add("FeatureEnabled", FeatureEnabled);
            }
            else if (FeatureEnabled != _oldSettingsDictionary["FeatureEnabled"])
            {
                // The cache is updated before the save, so a failed save is logged and the same
                // value will not be retried on the next toggle.
                _oldSettingsDictionary["FeatureEnabled"] = FeatureEnabled;

                try
                {
                    //Save the feature user setting
                    await _alertSettingsService.SaveUserFeaturePreference(FeatureEnabled);

                    //Save the setting for each saftey alert setting
                    foreach (var type in AlertTypeSettings)
                    {
                        // Each row switch is set to the master value; this changes the rows' bound
                        // values but not the cached category entries.
                        type.SettingValue = FeatureEnabled;
                    }

                    Log.ForContext("IsEnabled", FeatureEnabled.ToString(), false).Information("AllAlertsToggle");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error: Could Not Save Feature Setting");
                }
            }
        }

        private async Task ToggleSwitches(Object obj)
        {
            try
            {
                // A parameter that is not an AlertTypeSetting throws InvalidCastException, and a
                // category missing from the cache throws KeyNotFoundException in
                // CheckAndSaveSetting; both are caught and logged here.
                var alertType = (AlertTypeSetting)obj;
                await CheckAndSaveSetting(alertType.SettingValue, alertType.Category);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error: Could Not Save Alert Type Setting for {@Category}", obj);
            }
        }

        private async Task TogglePushNotification()
        {
            try
            {
                //Check if push notification does not equal old setting
                var updatedPushNotifSetting = _oldSettingsDictionary["EnableAlertPushNotif"];

                // Example: a cached false and PushNotifEnabled true saves true and updates the
                // cache; equal values do nothing.
                if (PushNotifEnabled != updatedPushNotifSetting)
                {

                    updatedPushNotifSetting = PushNotifEnabled;
            
                    //Save the user push notif setting
                    await _alertSettingsService.SaveUserPushNotifPreference(updatedPushNotifSetting);

                    //Update the old settings dictionary
                    _oldSettingsDictionary["EnableAlertPushNotif"] = updatedPushNotifSetting;

                    Log.ForContext("IsEnabled", PushNotifEnabled.ToString(), false).Information("PushNotificationToggle");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error: Could Not Save Push Notification Setting");
            }
        }

        /// <summary>
        /// Compares the row's current value with the cached one for settingName; for example, a
        /// cached true and a UI value of false caches false and then saves false for that category.
        /// </summary>
        private async Task CheckAndSaveSetting(bool currentUiSetting, string settingName)
        {
            //Check if setting does not equal old setting
            if (currentUiSetting != _oldSettingsDictionary[settingName])
            {
                //Update the cache
                _oldSettingsDictionary[settingName] = currentUiSetting;

                try
                {
                    //Save the setting
                    await _alertSettingsService.SaveUserCategoryPreference(settingName, currentUiSetting);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error: Could Not Save Alert Type Setting for {SettingName} to value {CurrentUiSetting}", settingName, currentUiSetting);
                }
            }
        }

        /// <summary>
        /// Adds or overwrites, so reloading on a later appearance does not throw on keys already
        /// cached.
        /// </summary>
        private void AddOrUpdateOldSettingsDictionary(string key, bool value)
        {
            if (_oldSettingsDictionary.ContainsKey(key))
            {
                _oldSettingsDictionary[key] = value;
            }
            else
            {
                _oldSettingsDictionary.Add(key, value);
            }
        }

        //This will requery upon any useage of back button since it goes to another page
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            // The busy flag is cleared at the end, after both fetches and the loop have
            // completed or after a failure.
            SetBusyFlag(true);

            try
            {
                base.ViewIsAppearing(sender, e);

                // Clearing first keeps repeated appearances from appending duplicate rows.
                AlertTypeSettings.Clear();
                EnableAllLabel = $"Enable IxvaNix Alerts";

                // Both fetches are awaited before any property is set; a failure in either skips
                // the rest of the load and leaves the list empty.
                _alertTypes = await _alertTypeSyncService.GetAsync();
                var alertConfig = await _alertSettingsService.Get();

                CanUserDisable = alertConfig.CanUserDisable;
                DisabledByAdmin = alertConfig.DisabledByAdmin;
                FeatureEnabled = alertConfig.FeatureEnabled;
                PushNotifEnabled = alertConfig.PushNotificationsEnabled;

                // These two entries seed the cache that ToggleAllAlerts and TogglePushNotification
                // compare against.
                AddOrUpdateOldSettingsDictionary("FeatureEnabled", FeatureEnabled);
                AddOrUpdateOldSettingsDictionary("EnableAlertPushNotif", PushNotifEnabled);

                //Setup build warning/error message
                ShowMsgForAdminSettings = false;

                // Marks the label when the user may not disable alerts, giving "Enable IxvaNix Alerts
                // *".
                if (!alertConfig.CanUserDisable)
                {
                    EnableAllLabel += " *";
                }

                // Each derived setting becomes one row unless its key is AlertTypeCategoryTollExit
                // or AlertTypeCategoryDirectionLessWorkZone, which are left out of both the list
                // and the cache.
                foreach (var das in alertConfig.DerivedAlertSettings)
                {
                    if (das.Key != AppConstants.Settings.AlertTypeCategoryTollExit && das.Key != AppConstants.Settings.AlertTypeCategoryDirectionLessWorkZone)
                    {
                        // Takes the description of the first alert type with the same category;
                        // when none matches, the key itself is shown, so a category with no alert
                        // type appears under its raw name.
                        var catDescripation = _alertTypes.Where(a => a.Category == das.Key).Select(a => a.CategoryDescription).FirstOrDefault();

                        if (catDescripation == null)
                        {
                            catDescripation = das.Key;
                        }

                        var item = new AlertTypeSetting
                        {
                            Category = das.Key,
                            CategoryDescription = catDescripation,
                            SettingValue = das.Value.Enabled,
                            AdminSetting = das.Value.AdminSetting
                        };

                        AlertTypeSettings.Add(item);

                        if(item.AdminSetting)
                        {
                            ShowMsgForAdminSettings = true;
                        }

                        // Caching the loaded value means a row toggle saves only when the user
                        // moves it away from this value.
                        AddOrUpdateOldSettingsDictionary(das.Key, das.Value.Enabled);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error: Could Not Load Alert Settings");
            }
            finally
            {
                SetBusyFlag(false);
            }
        }
    }
}
