/*
 * Backs the app settings screen. Each time the page appears, it reads the current user, refreshes
 * remote configuration and loads every toggle from the settings, nighttime mode, permission and
 * integration services. Each command then saves its toggle only when the displayed choice differs
 * from what was loaded or last saved, and it logs failures and some changes through Serilog. The
 * commands exist only after Init runs. Foreground notification settings are stored per user under
 * the username read on appearance, while the other toggles go to global settings or the nighttime
 * mode service.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.UI.Pages;
using Rg.Plugins.Popup.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using IxvaNix.Bypass.Mobile.Core.Helpers;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    /// <summary>
    /// Settings screen model: each toggle's bound property holds the displayed choice, and a
    /// matching private field holds the last saved value, so a command saves only when the two
    /// differ. Left unwoven by PropertyChanged.Fody, whose naming convention would take those
    /// saved fields for the properties' own and skip any set equal to the saved value.
    /// </summary>
    [PropertyChanged.DoNotNotify]
    public class SettingsPageModel : BasePageModel
    {
        private bool _fullScreenAlerts;
        /// <summary>
        /// Starts visible only on Android. SetShowFullScreenNotificationToggle recomputes it on
        /// every appearance and also hides it when the current integration requires draw-over.
        /// </summary>
        private bool _showFullScreenAlertsToggle = Device.RuntimePlatform == Device.Android;
        private bool _showTransponderDecisions;
        private bool _allowLocationDataCollection;
        // Unsaved foreground notification settings count as on, as the site and alert listeners take them.
        private bool _allowForegroundSiteNotifications = true;
        private bool _allowForegroundAlertNotifications = true;
        /// <summary>
        /// Set in ViewIsAppearing from the current user, or null when there is none. It is passed
        /// with every per-user read and save of the foreground notification settings, so those
        /// loaders must run after it is set.
        /// </summary>
        private string _username;

        /// <summary>
        /// The last loaded or saved nighttime mode. SetNighttimeMode compares the mode derived from
        /// the two switches against it to decide whether to save.
        /// </summary>
        private NighttimeModeSetting _setting;

        /// <summary>
        /// The displayed draw-over choice bound to the switch; _fullScreenAlerts keeps the saved
        /// value it is compared against.
        /// </summary>
        private bool _selectedFullScreenAlerts;
        public bool FullScreenAlerts
        {
            get { return _selectedFullScreenAlerts; }
            set
            {
                if (_selectedFullScreenAlerts == value)
                {
                    return;
                }

                _selectedFullScreenAlerts = value;
                RaisePropertyChanged(nameof(FullScreenAlerts));
            }
        }

        public bool ShowFullScreenAlertsToggle
        {
            get { return _showFullScreenAlertsToggle; }
            set
            {
                if (_showFullScreenAlertsToggle == value)
                {
                    return;
                }

                _showFullScreenAlertsToggle = value;
                RaisePropertyChanged(nameof(ShowFullScreenAlertsToggle));
            }
        }

        private bool _automaticMode;
        /// <summary>
        /// Together with NighttimeMode, encodes a single NighttimeModeSetting. When this is true
        /// the mode is Automatic, whatever NighttimeMode says.
        /// </summary>
        public bool AutomaticMode
        {
            get { return _automaticMode; }
            set
            {
                if (_automaticMode == value)
                {
                    return;
                }

                _automaticMode = value;
                RaisePropertyChanged(nameof(AutomaticMode));
            }
        }
        
        private bool _nighttimeMode;
        /// <summary>
        /// Counts only while AutomaticMode is false: true maps to On and false to Off.
        /// </summary>
        public bool NighttimeMode
        {
            get { return _nighttimeMode; }
            set
            {
                if (_nighttimeMode == value)
                {
                    return;
                }

                _nighttimeMode = value;
                RaisePropertyChanged(nameof(NighttimeMode));
            }
        }

        private bool _selectedShowTransponderDecisions;
        public bool ShowTransponderDecisions
        {
            get { return _selectedShowTransponderDecisions; }
            set
            {
                if (_selectedShowTransponderDecisions == value)
                {
                    return;
                }

                _selectedShowTransponderDecisions = value;
                RaisePropertyChanged(nameof(ShowTransponderDecisions));
            }
        }

        private bool _showLocationDataCollectionFeature;

        /// <summary>
        /// Only shows or hides the location collection switch, driven by the remote flag read in
        /// SetShowLocationDataCollectionFeature; the stored choice itself is
        /// AllowLocationDataCollection.
        /// </summary>
        public bool ShowLocationDataCollectionFeature
        {
            get { return _showLocationDataCollectionFeature; }
            set
            {
                if (_showLocationDataCollectionFeature == value)
                {
                    return;
                }

                _showLocationDataCollectionFeature = value;
                RaisePropertyChanged(nameof(ShowLocationDataCollectionFeature));
            }
        }

        private bool _selectedAllowLocationDataCollection;
        public bool AllowLocationDataCollection
        {
            get { return _selectedAllowLocationDataCollection; }
            set
            {
                if (_selectedAllowLocationDataCollection == value)
                {
                    return;
                }

                _selectedAllowLocationDataCollection = value;
                RaisePropertyChanged(nameof(AllowLocationDataCollection));
            }
        }

        /// <summary>
        /// Starts true like _allowForegroundSiteNotifications, so the two agree before loading and
        /// the command saves nothing until the switch actually changes.
        /// </summary>
        private bool _selectedAllowForegroundSiteNotifications = true;
        public bool AllowForegroundSiteNotifications
        {
            get { return _selectedAllowForegroundSiteNotifications; }
            set
            {
                if (_selectedAllowForegroundSiteNotifications == value)
                {
                    return;
                }

                _selectedAllowForegroundSiteNotifications = value;
                RaisePropertyChanged(nameof(AllowForegroundSiteNotifications));
            }
        }

        private bool _selectedAllowForegroundAlertNotifications = true;
        public bool AllowForegroundAlertNotifications
        {
            get { return _selectedAllowForegroundAlertNotifications; }
            set
            {
                if (_selectedAllowForegroundAlertNotifications == value)
                {
                    return;
                }

                _selectedAllowForegroundAlertNotifications = value;
                RaisePropertyChanged(nameof(AllowForegroundAlertNotifications));
            }
        }

        /// <summary>
        /// The command properties stay null until Init assigns them. Their setters raise change
        /// notification only when a different instance is set.
        /// </summary>
        private ICommand _setFullScreenAlertsCommand;
        public ICommand SetFullScreenAlertsCommand
        {
            get { return _setFullScreenAlertsCommand; }
            set
            {
                if (object.Equals(_setFullScreenAlertsCommand, value))
                {
                    return;
                }

                _setFullScreenAlertsCommand = value;
                RaisePropertyChanged(nameof(SetFullScreenAlertsCommand));
            }
        }

        private ICommand _setShowTransponderDecisionsCommand;
        public ICommand SetShowTransponderDecisionsCommand
        {
            get { return _setShowTransponderDecisionsCommand; }
            set
            {
                if (object.Equals(_setShowTransponderDecisionsCommand, value))
                {
                    return;
                }

                _setShowTransponderDecisionsCommand = value;
                RaisePropertyChanged(nameof(SetShowTransponderDecisionsCommand));
            }
        }

        private ICommand _setNighttimeModeCommand;
        public ICommand SetNighttimeModeCommand
        {
            get { return _setNighttimeModeCommand; }
            set
            {
                if (object.Equals(_setNighttimeModeCommand, value))
                {
                    return;
                }

                _setNighttimeModeCommand = value;
                RaisePropertyChanged(nameof(SetNighttimeModeCommand));
            }
        }

        private ICommand _setAllowLocationDataCollectionCommand;
        public ICommand SetAllowLocationDataCollectionCommand
        {
            get { return _setAllowLocationDataCollectionCommand; }
            set
            {
                if (object.Equals(_setAllowLocationDataCollectionCommand, value))
                {
                    return;
                }

                _setAllowLocationDataCollectionCommand = value;
                RaisePropertyChanged(nameof(SetAllowLocationDataCollectionCommand));
            }
        }

        private ICommand _setAllowForegroundSiteNotificationsCommand;
        public ICommand SetAllowForegroundSiteNotificationsCommand
        {
            get { return _setAllowForegroundSiteNotificationsCommand; }
            set
            {
                if (object.Equals(_setAllowForegroundSiteNotificationsCommand, value))
                {
                    return;
                }

                _setAllowForegroundSiteNotificationsCommand = value;
                RaisePropertyChanged(nameof(SetAllowForegroundSiteNotificationsCommand));
            }
        }

        private ICommand _setAllowForegroundAlertNotificationsCommand;
        public ICommand SetAllowForegroundAlertNotificationsCommand
        {
            get { return _setAllowForegroundAlertNotificationsCommand; }
            set
            {
                if (object.Equals(_setAllowForegroundAlertNotificationsCommand, value))
                {
                    return;
                }

                _setAllowForegroundAlertNotificationsCommand = value;
                RaisePropertyChanged(nameof(SetAllowForegroundAlertNotificationsCommand));
            }
        }

        private IAppSettingsService _settingsService;
        private readonly IRemoteConfigurationService _remoteConfigurationService;
        private readonly INighttimeModeService _nighttimeModeService;
        private readonly INativeInteractionService _nativeInteractionService;
        private readonly ITSPIntegrationService _tspIntegrationService;
        /// <summary>
        /// Only stores the services and sets the title. The commands are built in Init and the
        /// toggles are filled in ViewIsAppearing, so no service is called here.
        /// </summary>
        public SettingsPageModel(ICoreServices coreServices,
                                 INotificationScheduler notificatonScheduler,
                                 INighttimeModeService nighttimeModeService,
                                 IAppSettingsService settingsService,
                                 IRemoteConfigurationService remoteConfigurationService,
                                 INativeInteractionService nativeInteractionService,
                                 ITSPIntegrationService tspIntegrationService) : base(coreServices, notificatonScheduler)
        {
            Title = "App Settings";

            _nighttimeModeService = nighttimeModeService;
            _settingsService = settingsService;
            _remoteConfigurationService = remoteConfigurationService;
            _nativeInteractionService = nativeInteractionService;
            _tspIntegrationService = tspIntegrationService;
        }

        /// <summary>
        /// Creates the six commands, and each assignment raises change notification through its
        /// setter; running Init again replaces them with new instances. The Command&lt;object&gt;
        /// ones pass their parameter to methods that ignore it.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            SetNighttimeModeCommand = new Command<object>(async (obj) => await SetNighttimeMode(obj));
            SetShowTransponderDecisionsCommand = new Command<object>(async (obj) => await SetShowTransponderDecisions(obj));
            SetAllowLocationDataCollectionCommand = new Command(async () => await SetAllowLocationDataCollection());
            SetAllowForegroundSiteNotificationsCommand = new Command(async () => await SetAllowForegroundSiteNotifications());
            SetAllowForegroundAlertNotificationsCommand = new Command(async () => await SetAllowForegroundAlertNotifications());
            SetFullScreenAlertsCommand = new Command(async () => await SetFullScreenAlerts());
        }

        /// <summary>
        /// Turning the setting on saves it only after the permission is confirmed. For example, if
        /// the user turns it on, the permission is missing and the popup returns null, nothing is
        /// saved. Both the switch and _fullScreenAlerts go back to false, and the change is tracked
        /// with IsEnabled False.
        /// </summary>
        private async Task SetFullScreenAlerts()
        {
            if (FullScreenAlerts != _fullScreenAlerts)
            {
                // Recorded as saved before any await. If an exception follows, the field still
                // matches the switch, and the same choice is not sent again until the switch
                // changes.
                _fullScreenAlerts = FullScreenAlerts;

                try
                {
                    // Only save true if the permission is enabled (has a possiblity of being dropped if user taps home)
                    if (!_fullScreenAlerts)
                    {
                        // Turning the setting off needs no permission check, so it is saved
                        // directly.
                        await _settingsService.SaveGlobalSetting("EnableDrawOverAlerts", bool.FalseString);
                    }
                    else
                    {
                        // Need to validate the permission is enabled first
                        bool permissionEnabled = await _nativeInteractionService.CheckForDrawOverAppPermission();

                        if (permissionEnabled)
                        {
                            await _settingsService.SaveGlobalSetting("EnableDrawOverAlerts", bool.TrueString);
                        }
                        else
                        {
                            // Request permission
                            bool? userResponse = await Device.InvokeOnMainThreadAsync(async () =>
                            {
                                // Created and pushed on the main thread through
                                // InvokeOnMainThreadAsync; the awaited GetResult value comes back
                                // out as userResponse.
                                var permissionsPage = new DrawOverAppPermissionsPage(true);
                                await App.MainNavigationContainer.Navigation.PushPopupAsync(permissionsPage, false);

                                return await permissionsPage.GetResult();
                            });

                            // A null answer saves nothing and leaves any earlier
                            // EnableDrawOverAlerts value in place.
                            if (userResponse.HasValue)
                            {
                                // Save the result either way so we know what the user chose
                                await _settingsService.SaveGlobalSetting("EnableDrawOverAlerts", userResponse.ToString());
                            }

                            // Both the switch and the saved field take the popup's answer, with no
                            // answer counted as false, so the switch can flip back from what the
                            // user tapped.
                            FullScreenAlerts = _fullScreenAlerts = userResponse ?? false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Log
                    Log.Error(ex, "Error: Could Not Save Setting {setting}", "EnableDrawOverAlerts");
                }
                finally
                {
                    // Track the update
                    var trackProps = new Dictionary<string, string> { { "IsEnabled", _fullScreenAlerts.ToString() } };
                    // Runs in finally, so the change is tracked even when the save or the
                    // permission check threw. It reports whatever _fullScreenAlerts holds at that
                    // point.
                    await TrackSettingsChange("EnableDrawOverAlerts", trackProps);
                }
            }
        }

        /// <summary>
        /// Saves per user under _username. The stored text is True or False, which
        /// SetSiteNotificationToggle parses back with bool.TryParse.
        /// </summary>
        private async Task SetAllowForegroundSiteNotifications()
        {
            if (AllowForegroundSiteNotifications != _allowForegroundSiteNotifications)
            {
                _allowForegroundSiteNotifications = AllowForegroundSiteNotifications;

                try
                {
                    await _settingsService.SaveUserSetting("ForegroundSiteNotifSetting", _allowForegroundSiteNotifications.ToString().ToString(), _username);
                    // Logged only after the save completes; a failed save goes to the catch
                    // instead.
                    Log.ForContext("IsEnabled", _allowForegroundSiteNotifications.ToString()).Information("SiteForegroundToggle");
                }
                catch (Exception ex)
                {
                    // Log
                    Log.Error(ex, "Error: Could Not Save Setting {setting}", "ForegrounSiteNotificationSetting");
                }
            }
        }

        /// <summary>
        /// Follows the same flow as SetAllowForegroundSiteNotifications under the alert key, and
        /// SetAlertNotificationToggle reads the value back.
        /// </summary>
        private async Task SetAllowForegroundAlertNotifications()
        {
            if (AllowForegroundAlertNotifications != _allowForegroundAlertNotifications)
            {
                _allowForegroundAlertNotifications = AllowForegroundAlertNotifications;

                try
                {
                    await _settingsService.SaveUserSetting("ForegroundAlertNotifSetting", _allowForegroundAlertNotifications.ToString().ToString(), _username);
                    Log.ForContext("IsEnabled", _allowForegroundAlertNotifications.ToString()).Information("AlertForegroundToggle");
                }
                catch (Exception ex)
                {
                    // Log
                    Log.Error(ex, "Error: Could Not Save Setting {setting}", "ForegroundAlertNotificationSetting");
                }
            }
        }

        /// <summary>
        /// Saves the global location collection flag and then tracks it as MaxTollsToggle. Both
        /// steps sit in the try, so a failed save is logged but not tracked.
        /// </summary>
        private async Task SetAllowLocationDataCollection()
        {
            if (AllowLocationDataCollection != _allowLocationDataCollection)
            {
                _allowLocationDataCollection = AllowLocationDataCollection;

                try
                {
                    await _settingsService.SaveGlobalSetting("LocationCollection", _allowLocationDataCollection.ToString());

                    var properties = new Dictionary<string, string> { { "IsEnabled", _allowLocationDataCollection.ToString() } };
                    await TrackSettingsChange("MaxTollsToggle", properties);
                }
                catch (Exception ex)
                {
                    // Log
                    Log.Error(ex, "Error: Could Not Save Setting {setting}", "MaxTollsDataCollectionSetting");
                }
            }
        }

        /// <summary>
        /// Derives one NighttimeModeSetting from the two switches and saves it through the
        /// nighttime mode service only when it differs from _setting. For example, AutomaticMode
        /// false with NighttimeMode true gives On. The parameter is unused.
        /// </summary>
        private async Task SetNighttimeMode(object obj)
        {
            NighttimeModeSetting setting;

            if (AutomaticMode)
            {
                setting = NighttimeModeSetting.Automatic;
            }
            else
            {
                setting = NighttimeMode ? NighttimeModeSetting.On : NighttimeModeSetting.Off;
            }

            if (setting != _setting)
            {
                // Updated before the save, so after a failed save the same mode is not sent again
                // until the switches change.
                _setting = setting;

                try
                {
                    await _nighttimeModeService.SaveSetting(_setting);
                }
                catch (Exception ex)
                {
                    // Log
                    Log.Error(ex, "Error: Could Not Save Setting {setting}", "NighttimeModeSetting");
                }
            }
        }

        /// <summary>
        /// Saves the global ShowTransponderDecisionsMode flag as True or False when the switch
        /// differs from the loaded value; SetShowTransponderToggle reads the same key back.
        /// </summary>
        private async Task SetShowTransponderDecisions(object obj)
        {
            if (ShowTransponderDecisions != _showTransponderDecisions)
            {
                _showTransponderDecisions = ShowTransponderDecisions;

                try
                {
                    await _settingsService.SaveGlobalSetting("ShowTransponderDecisionsMode", _showTransponderDecisions.ToString());
                }
                catch (Exception ex)
                {
                    // Log
                    Log.Error(ex, "Error: Could Not Save Setting {setting}", "ShowTransponderDecisionsSetting");
                }
            }
        }

        /// <summary>
        /// Loads every toggle each time the page appears. The user is read first because the
        /// per-user loaders use _username, and remote configuration is refreshed before
        /// SetShowLocationDataCollectionFeature reads from it. As an async void override it cannot
        /// be awaited, and the rest of its work continues after the first await yields.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            var currentUser = await _coreServices.AuthenticationService.GetCurrentUser();
            _username = currentUser?.Username;

            // The busy flag is cleared after the try/catch, so a failing loader still ends the
            // busy state.
            SetBusyFlag(true);
            base.ViewIsAppearing(sender, e);

            // Make sure remote config is updated
            await _remoteConfigurationService.Refresh();

            // Set the default setting for the nighttime mode
            try
            {
                _setting = await _nighttimeModeService.GetSetting();

                // Maps the saved mode onto the two switches. Any value other than these three
                // leaves both switches as they were, while _setting still holds it.
                switch (_setting)
                {
                    case NighttimeModeSetting.Automatic:
                        AutomaticMode = true;
                        NighttimeMode = false;
                        break;
                    case NighttimeModeSetting.Off:
                        AutomaticMode = false;
                        NighttimeMode = false;
                        break;
                    case NighttimeModeSetting.On:
                        AutomaticMode = false;
                        NighttimeMode = true;
                        break;
                }

                // These loaders run one after another. An exception in any of them skips the rest,
                // and those toggles keep their earlier values.
                await SetShowFullScreenNotificationToggle();
                await SetLocationToggle();
                await SetSiteNotificationToggle();
                await SetAlertNotificationToggle();
                await SetShowTransponderToggle();
                await SetShowLocationDataCollectionFeature();
            }
            catch (Exception ex)
            {
                //Log
                Log.Error(ex, "Error: Could Not Set Settings");
            }

            SetBusyFlag(false);
        }

        /// <summary>
        /// Reads the MaxTollsFeature flag from the remote configuration that ViewIsAppearing
        /// refreshed just before.
        /// </summary>
        private async Task SetShowLocationDataCollectionFeature()
        {
            // Make sure we honor remote configuration toggle
            bool enabled = await _remoteConfigurationService.GetAsync<bool>("MaxTollsFeature");
            ShowLocationDataCollectionFeature = enabled;
        }

        /// <summary>
        /// Recomputes draw-over visibility and value. On a non-Android platform both end false and
        /// the switch is hidden. On Android with no saved setting, the switch stays off and is
        /// shown unless the integration requires draw-over. With a saved True, it shows on only if
        /// the permission is still granted.
        /// </summary>
        private async Task SetShowFullScreenNotificationToggle()
        {
            // Reset the value and set the default to false
            _fullScreenAlerts = false;
            // The saved field and the switch are reset together, so the command sees no pending
            // change after any early return.
            FullScreenAlerts = false;

            // Draw Over is only available on Android
            ShowFullScreenAlertsToggle = false;
            if (Device.RuntimePlatform != Device.Android)
            {
                return;
            }

            // Do not allow the user to disable if the tsp forces it
            ShowFullScreenAlertsToggle = !(_tspIntegrationService.CurrentTSP?.Configuration?.IsDrawOverRequired ?? false);

            // Check if the user has allowed/disallowed the app to use full screen notifications
            var setting = await _settingsService.GetGlobalSetting("EnableDrawOverAlerts");
            // A missing setting counts as false, which leaves the switch off without a permission
            // check.
            bool enabled = setting?.AsBoolean() ?? false;
            if (!enabled)
            {
                // If the user disallowed, exit. Otherwise, perform permission check
                return;
            }

            // A saved True counts only while the permission is granted now. The saved field takes
            // the same value, so a revoked permission shows off without triggering a save.
            _fullScreenAlerts = await _nativeInteractionService.CheckForDrawOverAppPermission();
            FullScreenAlerts = _fullScreenAlerts;
        }

        private async Task SetShowTransponderToggle()
        {
            // A global setting, as SetShowTransponderDecisions saves it and SiteListenerService reads it.
            var setting = await _settingsService.GetGlobalSetting("ShowTransponderDecisionsMode");
            // A missing setting keeps the field's current value, which is false on the first load.
            // Text that bool.TryParse rejects sets the field to false. For example, yes gives
            // false, while true or True gives true.
            if (setting?.Value != null)
            {
                bool.TryParse(setting.Value, out _showTransponderDecisions);
            }

            // Set from the saved field so the two agree and SetShowTransponderDecisions sees no
            // change.
            ShowTransponderDecisions = _showTransponderDecisions;
        }

        private async Task SetAlertNotificationToggle()
        {
            // Read per user with _username, which was set earlier in ViewIsAppearing. A missing
            // value keeps the field's current value, true on the first load, and unparsable text
            // makes it false.
            var setting = await _settingsService.GetUserSetting("ForegroundAlertNotifSetting", _username);
            if (setting?.Value != null)
            {
                bool.TryParse(setting.Value, out _allowForegroundAlertNotifications);
            }
            // Copies the parsed value to the switch, so the switch and the saved field start
            // equal.
            if (_allowForegroundAlertNotifications)
            {
                AllowForegroundAlertNotifications = true;
            }
            else
            {
                AllowForegroundAlertNotifications = false;
            }
        }

        private async Task SetLocationToggle()
        {
            AppSetting setting = await _settingsService.GetGlobalSetting("LocationCollection");

            // No stored value means location collection counts as allowed, while an unparsable
            // stored value counts as not allowed.
            if (setting?.Value == null)
            {
                _allowLocationDataCollection = true;
            }
            else
            {
                bool.TryParse(setting.Value, out _allowLocationDataCollection);
            }

            if (_allowLocationDataCollection)
            {
                AllowLocationDataCollection = true;
            }
            else
            {
                AllowLocationDataCollection = false;
            }
        }

        private async Task SetSiteNotificationToggle()
        {
            // Loads the site key the same way SetAlertNotificationToggle loads the alert key: a
            // missing value keeps the field, true at first, and unparsable text gives false.
            var setting = await _settingsService.GetUserSetting("ForegroundSiteNotifSetting", _username);
            if (setting?.Value != null)
            {
                bool.TryParse(setting.Value, out _allowForegroundSiteNotifications);
            }
            if (_allowForegroundSiteNotifications)
            {
                AllowForegroundSiteNotifications = true;
            }
            else
            {
                AllowForegroundSiteNotifications = false;
            }
        }

        private async Task TrackSettingsChange(string settingName, Dictionary<string, string> properties)
        {
            // Copies the caller's properties before adding SettingName, so the dictionaries built
            // by the setters are left unchanged. If properties already held a SettingName key, Add
            // would throw.
            var trackProperties = new Dictionary<string, string>(properties);
            trackProperties.Add("SettingName", settingName);

            Log.Debug("Tracking SettingChanged '{settingName}', Properties: {@properties}", settingName, trackProperties);
            // The same properties reach the SettingChanged information event through the enricher
            // from PropertyEnricher.Create, while the debug line above logs them destructured.
            Log.ForContext(PropertyEnricher.Create(trackProperties)).Information("SettingChanged");
        }
    }
}
