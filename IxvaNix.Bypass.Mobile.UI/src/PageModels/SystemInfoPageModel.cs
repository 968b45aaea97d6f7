/*
 * Backs a system information screen by gathering connectivity, device, version, site and
 * alert-type details into bindable properties, and by exposing commands for opening links,
 * refreshing sync data, updating the app and handling logs. Init builds the commands and the log
 * level list and sets isInitialized last. Because of that order, changes to CurrentLogLevel reach
 * the logging setup only after Init has run. ViewIsAppearing fills the display values each time
 * the page appears, with each lookup in its own try block so one failure does not stop the rest.
 * RefreshSiteData tries an online fetch, falls back to the local copy, and then chains into
 * RefreshAlertTypeData. Every property setter calls the class's own OnPropertyChanged, which
 * applies a parsed log level before raising the change.
 */
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Connectivity = Plugin.Connectivity.CrossConnectivity;
using DeviceInfo = Plugin.DeviceInfo.CrossDeviceInfo;
using Serilog;

using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;

using Serilog.Events;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    /// <summary>
    /// Each setter below returns early when the value is unchanged, using ordinal comparison for
    /// strings and == or Equals otherwise, so bindings are notified only on a real change.
    /// </summary>
    public class SystemInfoPageModel : BasePageModel
    {
        /// <summary>
        /// Holds "Online", "Offline" or "Unknown". It is set from the connectivity plugin in
        /// ViewIsAppearing and from the Essentials NetworkAccess value in OnConnectivityChanged.
        /// </summary>
        string connectivityDescription;
        public string ConnectivityDescription
        {
            get => connectivityDescription;
            private set
            {
                if (string.Equals(connectivityDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                connectivityDescription = value;
                OnPropertyChanged(nameof(ConnectivityDescription));
            }
        }

        string osRuntime;
        public string OSRuntime
        {
            get => osRuntime;
            private set
            {
                if (String.Equals(osRuntime, value, StringComparison.Ordinal))
                {
                    return;
                }
                osRuntime = value;
                OnPropertyChanged(nameof(OSRuntime));
            }
        }

        string osVersion;
        public string OSVersion
        {
            get => osVersion;
            private set
            {
                if (String.Equals(osVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                osVersion = value;
                OnPropertyChanged(nameof(OSVersion));
            }
        }

        string deviceHardware;
        public string DeviceHardware
        {
            get => deviceHardware;
            private set
            {
                if (String.Equals(deviceHardware, value, StringComparison.Ordinal))
                {
                    return;
                }
                deviceHardware = value;
                OnPropertyChanged(nameof(DeviceHardware));
            }
        }

        string customVersion;
        public string CustomVersion
        {
            get => customVersion;
            private set
            {
                if (String.Equals(customVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                customVersion = value;
                OnPropertyChanged(nameof(CustomVersion));
            }
        }

        string appStoreVersion;
        public string AppStoreVersion
        {
            get => appStoreVersion;
            private set
            {
                if (String.Equals(appStoreVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                appStoreVersion = value;
                OnPropertyChanged(nameof(AppStoreVersion));
            }
        }

        /// <summary>
        /// Holds display text rather than a bare number. It can be "Loading...", a count such as
        /// "7", "7 - Offline Count", "Unknown" or "Unknown: Error occurred".
        /// </summary>
        string siteCount;
        public string SiteCount
        {
            get => siteCount;
            private set
            {
                if (String.Equals(siteCount, value, StringComparison.Ordinal))
                {
                    return;
                }
                siteCount = value;
                OnPropertyChanged(nameof(SiteCount));
            }
        }

        string alertCount;
        public string AlertCount
        {
            get => alertCount;
            private set
            {
                if (String.Equals(alertCount, value, StringComparison.Ordinal))
                {
                    return;
                }
                alertCount = value;
                OnPropertyChanged(nameof(AlertCount));
            }
        }

        /// <summary>
        /// Follows the same text patterns as SiteCount and is written by ViewIsAppearing and
        /// RefreshAlertTypeData.
        /// </summary>
        string alertTypeCount;
        public string AlertTypeCount
        {
            get => alertTypeCount;
            private set
            {
                if (String.Equals(alertTypeCount, value, StringComparison.Ordinal))
                {
                    return;
                }
                alertTypeCount = value;
                OnPropertyChanged(nameof(AlertTypeCount));
            }
        }

        /// <summary>
        /// The setter is public so the view can change it. The value is expected to be one of the
        /// LogEventLevel names in LogLevels, and OnPropertyChanged passes it on to LoggingHelper.
        /// </summary>
        string currentLogLevel;
        public string CurrentLogLevel
        {
            get => currentLogLevel;
            set
            {
                if (String.Equals(currentLogLevel, value, StringComparison.Ordinal))
                {
                    return;
                }

                currentLogLevel = value;
                OnPropertyChanged(nameof(CurrentLogLevel));
            }
        }

        /// <summary>
        /// True when the version check reports either UpdateRecommended or UpdateRequired, and
        /// false on any other result or on error.
        /// </summary>
        bool versionUpdateRecommended;
        public bool VersionUpdateRecommended
        {
            get => versionUpdateRecommended;
            private set
            {
                if (versionUpdateRecommended == value)
                {
                    return;
                }
                versionUpdateRecommended = value;
                OnPropertyChanged(nameof(VersionUpdateRecommended));
            }
        }

        /// <summary>
        /// Turned on by ShowDiagnosticsCommand once the tap count reaches five.
        /// </summary>
        bool showDiagnosticInfo;
        public bool ShowDiagnosticInfo
        {
            get => showDiagnosticInfo;
            set
            {
                if(showDiagnosticInfo == value)
                {
                    return;
                }

                showDiagnosticInfo = value;
                OnPropertyChanged(nameof(ShowDiagnosticInfo));
            }
        }

        /// <summary>
        /// Only counts upward in this class. Once it reaches five, nothing here resets it, so the
        /// diagnostic info stays visible for the life of this page model.
        /// </summary>
        int showDiagnosticTapCount;
        public int ShowDiagnosticTapCount
        {
            get => showDiagnosticTapCount;
            set
            {
                if(showDiagnosticTapCount == value)
                {
                    return;
                }
                showDiagnosticTapCount = value;
                OnPropertyChanged(nameof(ShowDiagnosticTapCount));
            }
        }
        /// <summary>
        /// Equals on a List compares references, so assigning a new list with the same names still
        /// raises a notification.
        /// </summary>
        List<string> logLevels;
        public List<string> LogLevels
        {
            get => logLevels;
            set
            {
                if (Equals(LogLevels, value))
                {
                    return;
                }
                logLevels = value;
                OnPropertyChanged(nameof(LogLevels));
            }
        }

        /// <summary>
        /// This and the other command properties stay null until Init assigns them.
        /// </summary>
        ICommand privacyCommand;
        public ICommand PrivacyCommand
        {
            get => privacyCommand;
            set
            {
                if (Equals(privacyCommand, value))
                {
                    return;
                }
                privacyCommand = value;
                OnPropertyChanged(nameof(PrivacyCommand));
            }
        }

        ICommand termsCommand;
        public ICommand TermsCommand
        {
            get => termsCommand;
            set
            {
                if (Equals(termsCommand, value))
                {
                    return;
                }
                termsCommand = value;
                OnPropertyChanged(nameof(TermsCommand));
            }
        }

        ICommand licenseCommand;
        public ICommand LicenseCommand
        {
            get => licenseCommand;
            set
            {
                if (Equals(licenseCommand, value))
                {
                    return;
                }
                licenseCommand = value;
                OnPropertyChanged(nameof(LicenseCommand));
            }
        }

        ICommand faqCommand;
        public ICommand FaqCommand
        {
            get => faqCommand;
            set
            {
                if (Equals(faqCommand, value))
                {
                    return;
                }
                faqCommand = value;
                OnPropertyChanged(nameof(FaqCommand));
            }
        }

        ICommand userGuideCommand;
        public ICommand UserGuideCommand
        {
            get => userGuideCommand;
            set
            {
                if (Equals(userGuideCommand, value))
                {
                    return;
                }
                userGuideCommand = value;
                OnPropertyChanged(nameof(UserGuideCommand));
            }
        }

        ICommand supportEmailCommand;
        public ICommand SupportEmailCommand
        {
            get => supportEmailCommand;
            set
            {
                if (Equals(supportEmailCommand, value))
                {
                    return;
                }
                supportEmailCommand = value;
                OnPropertyChanged(nameof(SupportEmailCommand));
            }
        }

        ICommand supportPhoneCommand;
        public ICommand SupportPhoneCommand
        {
            get => supportPhoneCommand;
            set
            {
                if (Equals(supportPhoneCommand, value))
                {
                    return;
                }
                supportPhoneCommand = value;
                OnPropertyChanged(nameof(SupportPhoneCommand));
            }
        }

        ICommand refreshSiteListCommand;
        public ICommand RefreshSiteListCommand
        {
            get => refreshSiteListCommand;
            set
            {
                if (Equals(refreshSiteListCommand, value))
                {
                    return;
                }
                refreshSiteListCommand = value;
                OnPropertyChanged(nameof(RefreshSiteListCommand));
            }
        }

        ICommand updateVersionCommand;
        public ICommand UpdateVersionCommand
        {
            get => updateVersionCommand;
            set
            {
                if (Equals(updateVersionCommand, value))
                {
                    return;
                }
                updateVersionCommand = value;
                OnPropertyChanged(nameof(UpdateVersionCommand));
            }
        }

        ICommand shareLogsCommand;
        public ICommand ShareLogsCommand
        {
            get => shareLogsCommand;
            set
            {
                if (Equals(shareLogsCommand, value))
                {
                    return;
                }
                shareLogsCommand = value;
                OnPropertyChanged(nameof(ShareLogsCommand));
            }
        }

        ICommand showDiagnosticsCommand;
        public ICommand ShowDiagnosticsCommand
        {
            get => showDiagnosticsCommand;
            set
            {
                if (Equals(showDiagnosticsCommand, value))
                {
                    return;
                }
                showDiagnosticsCommand = value;
                OnPropertyChanged(nameof(ShowDiagnosticsCommand));
            }
        }

        ICommand openLogsCommand;
        public ICommand OpenLogsCommand
        {
            get => openLogsCommand;
            set
            {
                if (Equals(openLogsCommand, value))
                {
                    return;
                }
                openLogsCommand = value;
                OnPropertyChanged(nameof(OpenLogsCommand));
            }
        }

        ICommand mailLogsCommand;
        public ICommand MailLogsCommand
        {
            get => mailLogsCommand;
            set
            {
                if (Equals(mailLogsCommand, value))
                {
                    return;
                }
                mailLogsCommand = value;
                OnPropertyChanged(nameof(MailLogsCommand));
            }
        }

        /// <summary>
        /// Set once in the constructor and used by the version, app store and alert-type lookups.
        /// </summary>
        IAppVersionService _appVersionService;
        IDeviceService _deviceService;
        IOfflineSyncManager<AlertTypeSync> _alertTypeSyncService;

        public SystemInfoPageModel(
            ICoreServices coreServices,
            INotificationScheduler notificatonScheduler,
            IAppVersionService appVersionService,
            IDeviceService deviceService,
            IOfflineSyncManager<AlertTypeSync> alertTypeSyncService)
            : base(coreServices, notificatonScheduler)
        {
            Title = "System Information";
            _alertTypeSyncService = alertTypeSyncService;
            _appVersionService = appVersionService;
            _deviceService = deviceService;
        }

        public override void Init(object initData)
        {
            // The base Init runs first, before any command or log level state is set up here.
            base.Init(initData);

            // All link commands go through OpenLink, which builds a Uri and hands it to the
            // Essentials Launcher.
            PrivacyCommand = new Command(()=> OpenLink("https://secure.vendor.example/Static/PrivacyPolicy.aspx"));
            TermsCommand = new Command(()=> OpenLink("http://vendor.example/terms/"));
            LicenseCommand = new Command(()=> OpenLink("http://vendor.example/terms/"));

            FaqCommand = new Command(()=> OpenLink("http://vendor.example/knowledge-base/#Motion"));
            UserGuideCommand = new Command(()=> OpenLink("http://vendor.example/MOTION-driver/"));
            SupportEmailCommand = new Command(()=> OpenLink("mailto:support@vendor.example"));
            // The mailto and tel schemes let the operating system choose the mail or phone
            // handler, so no extra handling is needed here.
            SupportPhoneCommand = new Command(()=> OpenLink("tel:8005550199"));

            // The canExecute delegate blocks the update while IsBusy is set, for example while
            // ViewIsAppearing is still loading data.
            UpdateVersionCommand = new Command(async () => await UpdateVersion(), () => !IsBusy);

            // It has no canExecute delegate, so a refresh can start even while the page is busy.
            RefreshSiteListCommand = new Command(async () => await RefreshSiteData());

            // Example: taps one to four leave ShowDiagnosticInfo false, and the fifth tap makes
            // the count 5, so the check 5 >= 5 turns it on.
            ShowDiagnosticsCommand = new Command(()=>{
                ShowDiagnosticTapCount = ShowDiagnosticTapCount+1;
                ShowDiagnosticInfo = ShowDiagnosticTapCount >= 5;
            });

            // Opens the current log file with whichever viewer the operating system picks. The
            // path is looked up each time the command runs, not when it is created.
            OpenLogsCommand = new Command(async () => await Launcher.OpenAsync(new OpenFileRequest("Latest Logs", new ReadOnlyFile(LoggingHelper.GetCurrentLogFilePath()))), () => !IsBusy);

            // Hands the same current log file to the platform share sheet rather than opening it
            // directly.
            ShareLogsCommand = new Command(async () => await Share.RequestAsync(new ShareFileRequest("Latest Logs", new ShareFile(LoggingHelper.GetCurrentLogFilePath()))), () => !IsBusy);
            
            // The prompt and alert must run on the UI thread. The task from
            // InvokeOnMainThreadAsync is not awaited, so the command returns before the user
            // answers.
            MailLogsCommand = new Command(()=>{
                Device.InvokeOnMainThreadAsync(async () => {
                    // DisplayPromptAsync gives null when the user cancels, and then nothing is
                    // sent.
                    var notes = await Application.Current.MainPage.DisplayPromptAsync("Sending Logs To IxvaNix", "Please enter any notes about the logs you are sending", "Send", "Cancel", "Optional");
                    if (notes == null)
                    {
                        return;
                    }
                    
                    // An empty answer is not null, so it still sends the logs, with empty notes.
                    LoggingHelper.SendLogsToAppCenter(notes);
                    await Application.Current.MainPage.DisplayAlert("Logs Sent", "Logs have been sent to IxvaNix", "OK");
                });
            });
            
            // The names come from Serilog's LogEventLevel in declaration order, from Verbose to
            // Fatal, and each one parses back through Enum.TryParse in OnPropertyChanged.
            LogLevels = Enum.GetNames(typeof(LogEventLevel)).ToList();
            // This assignment runs while isInitialized is still false, so it only shows the
            // current level and does not call UpdateLogLevel.
            CurrentLogLevel = LoggingHelper.GetCurrentLogLevel();

            // From this point on, setting CurrentLogLevel changes the live logging level.
            isInitialized = true;
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Each awaited lookup has its own try
        /// block so a failure is logged and not thrown out of the event. The busy flag stays set
        /// until every lookup has finished.
        /// </summary>
        protected override async void ViewIsAppearing(System.Object sender, System.EventArgs e)
        {
            SetBusyFlag(true);
            base.ViewIsAppearing(sender, e);
            
            try
            {
                // Uses the plugin's IsConnected flag, while later updates come from NetworkAccess
                // in OnConnectivityChanged.
                ConnectivityDescription = Connectivity.Current.IsConnected ? "Online" : "Offline";
            }
            catch (Exception ex)
            {
                ConnectivityDescription = "Unknown";
                Log.Error(ex, "Error getting connectivity status");
            }

            try
            {
                // If any of these reads throws, no fallback text is set and the remaining
                // properties keep their earlier values.
                OSRuntime = DeviceInfo.Current.Platform.ToString();
                OSVersion = DeviceInfo.Current.Version;
                DeviceHardware = DeviceInfo.Current.Model;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting device info");
            }

            CustomVersion = DeviceInfo.Current.AppBuild;

            try
            {
                // On failure AppStoreVersion keeps its earlier value instead of switching to a
                // placeholder.
                AppStoreVersion = await _appVersionService.GetCurrentAppVersion();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting app store version");
            }

            try
            {
                // Passes false, the same argument RefreshSiteData uses for its offline fallback. A
                // null result shows as "0".
                var siteObjectsSync = await _coreServices.SiteSyncService.GetAsync(false);
                SiteCount = (siteObjectsSync?.Count() ?? 0).ToString();
            }
            catch (Exception ex)
            {
                SiteCount = "Unknown";
                Log.Error(ex, "Error getting site count");
            }

            try
            {
                // Reads alert types with the same false argument, and a null result likewise
                // becomes "0".
                var alertTypesSync = await _alertTypeSyncService.GetAsync(false);
                AlertTypeCount = (alertTypesSync?.Count() ?? 0).ToString();
            }
            catch (Exception ex)
            {
                AlertTypeCount = "Unknown";
                Log.Error(ex, "Error getting alert type count");
            }

            try
            {
                // One version check decides whether the update prompt shows. Both recommended and
                // required updates set it to true.
                var appVersionCheck = await _appVersionService.CheckDeviceVersion();
                VersionUpdateRecommended = appVersionCheck == AppVersionCheck.UpdateRecommended || appVersionCheck == AppVersionCheck.UpdateRequired;
            }
            catch (Exception ex)
            {
                VersionUpdateRecommended = false;
                Log.Error(ex, "Error checking device version");
            }

            SetBusyFlag(false);
        }

        /// <summary>
        /// TryOpenAsync is not awaited, so the busy flag is cleared as soon as the launch starts,
        /// not when it finishes. A string that is not a valid URI makes the Uri constructor throw
        /// before Launcher is called.
        /// </summary>
        protected void OpenLink(string uriString)
        {
            SetBusyFlag(true);
            Launcher.TryOpenAsync(new Uri(uriString));
            SetBusyFlag(false);
        }

        /// <summary>
        /// The count text is replaced with a loading message before the fetch. An exception,
        /// including one from the online call, skips the offline fallback and shows the error text
        /// instead.
        /// </summary>
        protected async Task RefreshAlertTypeData()
        {
            AlertTypeCount = "Loading..";
            SetBusyFlag(true);
            try
            {
                IEnumerable<AlertTypeSync> alertTypeSyncs = null;
                // When offline, the online call is skipped, so alertTypeSyncs stays null and the
                // next branch falls back to the local copy.
                if(Connectivity.Current.IsConnected)
                {
                    alertTypeSyncs = await _alertTypeSyncService.GetAsync(true);
                }

                // This branch also covers an online call that returns null. Example: online
                // returns null and 12 types are stored locally, so the text becomes "12 - Offline
                // Count".
                if(alertTypeSyncs == null)
                {
                    alertTypeSyncs = await _alertTypeSyncService.GetAsync(false);
                    AlertTypeCount = (alertTypeSyncs?.Count() ?? 0).ToString() + " - Offline Count";
                }
                else
                {
                    AlertTypeCount = (alertTypeSyncs?.Count() ?? 0).ToString();
                }
            }                
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting alert type count");
                AlertTypeCount = "Unknown: Error occurred";
            }
            
            SetBusyFlag(false);
        }

        /// <summary>
        /// Only forwards to the device service. UpdateVersionCommand awaits the task it returns.
        /// </summary>
        Task UpdateVersion()
        {
            return _deviceService.OpenAppStore();
        }

        /// <summary>
        /// Uses the same online-first, local-fallback flow as RefreshAlertTypeData, with the site
        /// sync service from the core services.
        /// </summary>
        protected async Task RefreshSiteData()
        {
            SiteCount = "Loading...";
            SetBusyFlag(true);
            try
            {
                IEnumerable<SiteSync> siteObjectsSyncs = null;
                if(Connectivity.Current.IsConnected)
                {
                    siteObjectsSyncs = await _coreServices.SiteSyncService.GetAsync(true);
                }

                if(siteObjectsSyncs == null)
                {
                    siteObjectsSyncs = await _coreServices.SiteSyncService.GetAsync(false);
                    SiteCount = (siteObjectsSyncs?.Count() ?? 0).ToString() + " - Offline Count";
                }
                else
                {
                    SiteCount = (siteObjectsSyncs?.Count() ?? 0).ToString();
                }
                
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting site count");
                SiteCount = "Unknown: Error occurred";
            }
            
            // The busy flag is cleared here and then set again inside RefreshAlertTypeData, so it
            // is briefly off between the two refreshes.
            SetBusyFlag(false);
            // Alert types refresh only after the site step has finished, whether it succeeded or
            // not.
            await RefreshAlertTypeData();
        }

        public override void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Only NetworkAccess.Internet counts as online. Local, ConstrainedInternet, None and
            // Unknown all show "Offline".
            var access = e.NetworkAccess;
            base.OnConnectivityChanged(sender, e);
            ConnectivityDescription = access == NetworkAccess.Internet ? "Online" : "Offline";
        }


        /// <summary>
        /// Stays false until the end of Init and keeps OnPropertyChanged from applying a log level
        /// during setup.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// For a CurrentLogLevel change after Init, the text is parsed case-sensitively. For
        /// example, "Debug" becomes LogEventLevel.Debug and is applied through UpdateLogLevel. Text
        /// that does not parse skips that step, and the property change is raised in every case.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if(propertyName == nameof(CurrentLogLevel) && 
                isInitialized &&
                Enum.TryParse<LogEventLevel>(CurrentLogLevel, out var currentLogLevelEnum))
            {
                LoggingHelper.UpdateLogLevel(currentLogLevelEnum);
            }
            base.RaisePropertyChanged(propertyName);
        }
    }
}
