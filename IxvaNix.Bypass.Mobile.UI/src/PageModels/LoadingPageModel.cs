/*
 * Runs the app's start-up sequence while the loading page is shown. On the first appearance only,
 * it seeds default settings and resets local sync tables whose stored schema marker differs. It
 * then syncs alert types and checks the app version against the server, which may stop at a
 * version prompt. Next it requests permissions, signs in with persisted credentials, and switches
 * the root navigation to the main or the login container. Progress goes out as "ProgressBar"
 * messages with a fraction and text. The post-version steps also run again from the
 * recommended-version prompt's continue handler and from the "USE_BYOD_MODE" message.
 */
using System;
using System.Threading.Tasks;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.UI.Extensions;
using Serilog;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class LoadingPageModel : BasePageModel
    {
        private readonly IAppLifeCycleService _appLifeCycleService;
        private readonly IAppSettingsService _appSettingsService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAppVersionService _appVersionService;
        private readonly IOfflineSyncManager<AlertTypeSync> _alertTypeSyncService;
        private readonly IOfflineSyncManager<SiteSync> _siteSyncService;
        private readonly IEULAAckUIService _eulaAckUIService;
        private readonly IAlertSettingsService _alertSettingsService;
        private readonly IPermissionsUIService _permissionsUIService;
        private readonly ITSPIntegrationService _tspIntegrationService;

        /// <summary>
        /// Filled in RunAuthenticateSteps and handed to LoginPageModel as init data when the login
        /// container is created.
        /// </summary>
        private LoginParameters _loginParameters;
        /// <summary>
        /// Set by RunPostVersionCheckSteps just before RunInitialPageSteps reads it to choose
        /// between the main and the login navigation.
        /// </summary>
        private bool _signedIn;
        /// <summary>
        /// Ensures the start-up sequence runs only on the first appearance of this page.
        /// </summary>
        private bool _isInitialViewIsAppearing = true;
        private bool _isFirstLaunch;
        private bool _tspInstalled;
        private TelematicsProvider _detectedProvider;

		public LoadingPageModel(IAppLifeCycleService appLifeCycleService, 
                                ICoreServices coreServices, 
                                IAuthenticationService authenticationService, 
                                INotificationScheduler notificatonScheduler,  
                                IAppVersionService appVersionService,
                                IEULAAckUIService eulaAckUIService, 
                                IOfflineSyncManager<AlertTypeSync> alertTypeSyncService, 
                                IAlertSettingsService alertSettingService,
                                IPermissionsUIService permissionsUIService,
                                IOfflineSyncManager<SiteSync> siteSync,
                                ITSPIntegrationService telematicsIntegrationService) 
                                : base(coreServices, notificatonScheduler)
        {
            _appLifeCycleService = appLifeCycleService;
            // Taken from the core services bundle; the other services arrive as constructor
            // parameters.
            _appSettingsService = _coreServices.AppSettingsService;
            _authenticationService = authenticationService;
            _appVersionService = appVersionService;
            _alertTypeSyncService = alertTypeSyncService;
            _eulaAckUIService = eulaAckUIService;
            _alertSettingsService = alertSettingService;
            _permissionsUIService = permissionsUIService;
            _siteSyncService = siteSync;
            _tspIntegrationService = telematicsIntegrationService;

            // A "USE_BYOD_MODE" message from ConnectTspPromptPageModel reruns authentication and
            // page selection without repeating the version check.
            MessagingCenter.Subscribe<ConnectTspPromptPageModel>(this, "USE_BYOD_MODE", UseByodMode);
        }

        ~LoadingPageModel()
        {
            // Removes the BYOD subscription when this instance is finalised.
            MessagingCenter.Unsubscribe<ConnectTspPromptPageModel>(this, "USE_BYOD_MODE");
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Starts the lifecycle service on every Init call.
            _appLifeCycleService.Start();
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            // The base appearing logic runs on every appearance, even when the guard below
            // returns.
            base.ViewIsAppearing(sender, e);

            if (!_isInitialViewIsAppearing)
                return;

            // Cleared before the first await, so an appearance during the awaits below does not
            // start a second sequence.
            _isInitialViewIsAppearing = false;

            await AssignDefaultSettings();
            // The schema checks run before the sync, so any reset of the alert-type tables happens
            // before they are filled again.
            await CheckDbVersion();
           
            await SyncAlertTypes();

            var appVersionWithinRange = await RunAppVersionCheckSteps();

            // False means a version prompt was pushed. A minimum-required prompt ends start-up
            // here, while a recommended prompt resumes through OnPromptContinue.
            if (!appVersionWithinRange)
                return;

            // Skipped when a telematics provider launched the app. continueOnDeny lets start-up go
            // on after a refusal, and a null CurrentTSP passes a null configuration.
            if (!App.IsLaunchedByTSP)
                await _permissionsUIService.EnsureRequiredPermissions(_tspIntegrationService.CurrentTSP?.Configuration, showUISettings: false, continueOnDeny: true);
           
            await RunPostVersionCheckSteps();
        }

        private async Task RunPostVersionCheckSteps()
        {
            try
            {
                // Authenticate
                _signedIn = await RunAuthenticateSteps();

                // Launch Home or Login
                await RunInitialPageSteps();
            }
            catch (Exception err)
            {
                // A failure here is only logged, so no root navigation is switched.
                Log.Error(err, "Error: Could Not Run Post Version Check Steps");
            }
        }
        
        private async Task<bool> RunAppVersionCheckSteps()
        {
            UpdateProgress("Fetching app versions...", 0.2);

            try
            {
                // Get AppVersions from server
                await _appVersionService.FetchFromServer();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error: Could Not Fetch App Version");
            }

            UpdateProgress("Confirming app version...", 0.5);

            // Check current device version against known server versions
            var appVersionCheck = await _appVersionService.CheckDeviceVersion();

            if (appVersionCheck == AppVersionCheck.BelowMinRequired)
            {
                // Pushed with no handler, so nothing resumes start-up after this prompt.
                await CoreMethods.PushSessionPopupPageModel<MinimumRequiredVersionPromptPageModel>(null);

                return false;
            }
            else if (appVersionCheck == AppVersionCheck.BelowMinRecommended)
            {
                var lastRecommendedVersionNotification = await _appVersionService.GetLastNotificationTimestamp();
                // Compares local calendar days, not elapsed time. For example, a notice at 23:50
                // and a launch at 00:10 give a delta of 1 day, so the prompt shows again.
                var notifyDate = lastRecommendedVersionNotification.ToLocalTime().Date;
                var now = DateTime.Now.Date;
                var delta = now - notifyDate;

                // Shows the recommended prompt at most once per calendar day. Otherwise the method
                // falls through and returns true as if the version were fine.
                if (delta.Days >= 1)
                {
                    // The timestamp is saved before the prompt is pushed, so the notice counts as
                    // given even if the prompt is dismissed.
                    await _appVersionService.SetLastNotificationTimestampAsync(DateTimeOffset.Now);
                    await CoreMethods.PushSessionPopupPageModel<MinimumRecommendedVersionPromptPageModel>(new EventHandler<PromptSelectionEventArguments>(OnPromptContinue));

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs when the user continues past the recommended-version prompt and resumes start-up
        /// from authentication.
        /// </summary>
        private async void OnPromptContinue(object sender, PromptSelectionEventArguments e)
        {
            await RunPostVersionCheckSteps();
        }

        private async Task SignOut(IAuthenticationService authenticationService)
        {
            await authenticationService.SignOut();
        }

        private void UpdateProgress(string message, double progressTotal)
        {
            // The tuple carries the fraction first and the message second.
            var progressArgs = new Tuple<double, string>(progressTotal, message);
            MessagingCenter.Send(this, "ProgressBar", progressArgs);
        }

        private async Task<bool> RunAuthenticateSteps()
        {
            UpdateProgress("Authenticating...", 0.6);

            string lastLoginUsername = string.Empty;
            var signedIn = false;
            _loginParameters = new LoginParameters();

            var lastLoginUsernameSetting = await _appSettingsService.GetGlobalSetting("LastLoginUsername");

            lastLoginUsername = lastLoginUsernameSetting?.Value;

            // Sign-in is tried only for a non-blank last username with persisted credentials. The
            // credential check is waited on synchronously through Result.
            if (!string.IsNullOrWhiteSpace(lastLoginUsername) && _authenticationService.HasPersistedCredentialsForAsync(lastLoginUsername).Result)
            {
                signedIn = await _authenticationService.SignIn(lastLoginUsername);
            }

            // Kept even when sign-in fails, so LoginPageModel receives the last username.
            _loginParameters.LastLoginUsername = lastLoginUsername;

            if (signedIn)
            {
                UpdateProgress("Authenticated...", 0.7);

                // Read synchronously through AsyncHelper.RunSync inside this async method.
                var revokeTokenSetting = AsyncHelper.RunSync(() => _appSettingsService.GetGlobalSetting("RefreshTokenRevoked"));

                //force the user to log in again after 29 days
                var tokenRevokedDateString = revokeTokenSetting?.Value;
                // A missing or unreadable value leaves DateTime.MinValue, so the user signs in again.
                DateTime.TryParse(tokenRevokedDateString, out var tokenRevokedDate);
                // The difference is measured from the current UTC time.
                var difference = DateTime.UtcNow - tokenRevokedDate;

                // Days truncates to whole days. For example, 28 days 23 hours gives 28 and the
                // user stays signed in, while 29 days or more, including the DateTime.MinValue
                // case, signs the user out.
                if ((int)(difference).Days >= 29)
                {
                    await SignOut(_authenticationService);
                    signedIn = false;
                }
            }

            return signedIn;
        }

        private async Task RunInitialPageSteps()
        {
            try
            {
                if (_signedIn)
                {
                    UpdateProgress("Determining assigned vehicle...", 0.8);

                    var assignedVehicle = await _coreServices.VehicleService.GetAssigned();

                    // Admin alert settings are refreshed only for an assigned vehicle that has an
                    // account number.
                    if (assignedVehicle != null && assignedVehicle.AccountNumber != null)
                    {
                        UpdateProgress("Fetching your admin settings...", 0.9);
                        await _alertSettingsService.Refresh(assignedVehicle.AccountNumber);
                    }

                    // A vehicle with both a plate and a base state opens the landing page.
                    // Anything else, including no assigned vehicle, opens vehicle selection.
                    if (!string.IsNullOrWhiteSpace(assignedVehicle?.LicensePlate) && !string.IsNullOrWhiteSpace(assignedVehicle?.BaseState))
                    {
                        App.MainNavigationContainer = new FreshNavigationContainer(FreshMvvm.FreshPageModelResolver.ResolvePageModel<LandingPageModel>(), "MainNavigation");
                    }
                    else
                        App.MainNavigationContainer = new FreshNavigationContainer(FreshMvvm.FreshPageModelResolver.ResolvePageModel<SelectVehiclePageModel>(), "MainNavigation");

                    //check for EULA acceptance
                    await _eulaAckUIService.CheckForEulaAcceptance();

                    // The EULA check above is awaited before the progress reaches 1.0 and the root
                    // is switched.
                    UpdateProgress("Launching IxvaNix ...", 1.0);

                    ((NavigationPage)App.MainNavigationContainer).BarBackgroundColor = Color.FromHex("#1E252D");
                    ((NavigationPage)App.MainNavigationContainer).BarTextColor = Color.White;
                    // Switches to the container registered above under the "MainNavigation" name.
                    CoreMethods.SwitchOutRootNavigation("MainNavigation");
                }
                // With a telematics provider detected, its integration owns the navigation
                // (integration page, driving mode or its error), so Login is not switched to.
                else if (_tspIntegrationService.Provider == TelematicsProvider.NotDetected)
                {
                    // The login container is created only once.
                    if (App.LoginNavigationContainer == null)
                    {
                        // _loginParameters, built during authentication, becomes the
                        // LoginPageModel's init data.
                        App.LoginNavigationContainer = new FreshNavigationContainer(FreshMvvm.FreshPageModelResolver.ResolvePageModel<LoginPageModel>(_loginParameters), "LoginNavigation");
                        ((NavigationPage)App.LoginNavigationContainer).BarBackgroundColor = Color.FromHex("#1E252D");
                        ((NavigationPage)App.LoginNavigationContainer).BarTextColor = Color.White;
                    }
                    UpdateProgress("Launching IxvaNix", 1.0);
                    CoreMethods.SwitchOutRootNavigation("LoginNavigation");
                }
            }
            catch (Exception e)
            {
                // Any failure in vehicle lookup, settings refresh or navigation is logged, and
                // start-up stops on this page.
                Log.Error(e, "Could not run inital page steps");
            }
        }

        private async Task SyncAlertTypes()
        {
            try
            {
                // Sync with api
                await _alertTypeSyncService.SyncAsync();
            }
            catch (Exception err)
            {
                Log.Error(err, "Error: Could Not Sync Alert Types");
            }
        }
        /// <summary>
        /// Checks the alert tables first, then the site sync tables; each check catches its own
        /// errors.
        /// </summary>
        private async Task CheckDbVersion()
        {
            await CheckAlertDbVersion();
            await CheckSiteSyncDbVersion();
        }

        private async Task AssignDefaultSettings()
        {
            try
            {
                // bool.ToString stores "True", and only when the setting has no value yet.
                await AssignWhenNull("ShowTransponderDecisionsMode", true);
                await AssignWhenNull("EnableAllAlerts", true);
            } 
            catch (Exception err)
            {
                Log.Error(err, "Error: Could Not Assign Default Settings");
            }
        }

        private async Task AssignWhenNull(string settingname, bool defaultValue)
        {
            var settings = await _appSettingsService.GetGlobalSetting(settingname);
            // A missing setting and a setting with a null value are treated the same.
            if (settings?.Value == null)
            {
                await _appSettingsService.SaveGlobalSetting(settingname, defaultValue.ToString());
            }
        }

        private async Task CheckAlertDbVersion()
        {
            try
            {
                var settings = await _appSettingsService.GetGlobalSetting("AlertDbSchemaVersion");
                // Any value other than "7", including a missing setting, resets the local alert
                // tables. The marker is saved only after the reset succeeds, so a failed reset is
                // retried on a later launch.
                if (settings?.Value != "7")
                {
                    await _alertTypeSyncService.ResetLocalTables();
                    await _appSettingsService.SaveGlobalSetting("AlertDbSchemaVersion", "7");
                }
            }
            catch (Exception)
            {
                Log.Error("Could not check alert db version");
            }

        }

        private async Task CheckSiteSyncDbVersion()
        {
            try
            {
                var settings = await _appSettingsService.GetGlobalSetting("SiteSyncDbVersion");
                // Same pattern as the alert check: any value other than "2" resets the site sync
                // tables before the marker is saved.
                if (settings?.Value != "2")
                {
                    await _siteSyncService.ResetLocalTables();
                    await _appSettingsService.SaveGlobalSetting("SiteSyncDbVersion", "2");
                }
            }
            catch (Exception err)
            {
                Log.Error(err, "Could not check site sync db version");
            }

        }

        private async void UseByodMode(ConnectTspPromptPageModel sender)
        {
            // Reruns authentication and page selection from the BYOD prompt, skipping defaults,
            // schema checks, sync and the version check.
            await RunPostVersionCheckSteps();
        }

        private void DetectTspInstalled()
        {
        }
    }
}
