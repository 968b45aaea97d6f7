/*
 * Decides when the app should bring itself over another app to show decisions, and when it may
 * hand the screen back. Three flags carry state between calls. siteActive is set by a Site-sourced
 * foreground request and cleared by the matching return request. alertActive is pushed in through
 * UpdateAlertsActiveState. _appWasForegrounded records that this class brought the app forward:
 * ForeGroundAppForDecisions sets it, ReturnTspAppToForeGround consumes it, and Start and
 * OnBackground clear it.
 */
namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    using System;
    using System.Threading.Tasks;
    using global::Xamarin.Forms;
    using Interfaces.Dependencies;
    using Interfaces.Services;
    using Microsoft.AppCenter.Crashes;
    using Models.Enums;
    using IxvaNix.Bypass.Mobile.Core.Helpers;
    using Serilog;
    using IAppLifeCycle = Interfaces.IAppLifeCycle;

    public class FullScreenNotificationOrchestrator : IFullScreenNotificationOrchestratorService, IAppLifeCycle
    {
        private INativeInteractionService _nativeInteractionService;
        private readonly IAppSettingsService _appSettingsService;
        private readonly ITSPIntegrationService _tspIntegrationService;
        private bool siteActive = false;
        private bool alertActive = false;
        private bool _appWasForegrounded;

        public FullScreenNotificationOrchestrator(INativeInteractionService nativeInteractionService, IAppSettingsService appSettingsService, ITSPIntegrationService tspIntegrationService)
        {

            _nativeInteractionService = nativeInteractionService;
            _appSettingsService = appSettingsService;
            _tspIntegrationService = tspIntegrationService;

        }


        public void Start()
        {
            _appWasForegrounded = false;
        }

        public void OnForeground()
        {
        }

        public void OnBackground()
        {
            // If the user brings the app back to the foreground, we should not send it back to background.
            _appWasForegrounded = false;
        }

        /// <summary>
        /// Checks run in order: the global draw-over setting and permission, then the current TSP's
        /// configuration (skipped when there is no current TSP), and only then the native
        /// foreground call. isInFullScreen is only logged here.
        /// </summary>
        public async Task<bool> ForeGroundAppForDecisions(NotificationSource source, bool isInFullScreen)
        {
            Log.Debug("Entered with Source:{Source}, IsInFullScreen:{IsInFullScreen}, appWasForegrounded:{appWasForegrounded} ", source, isInFullScreen, _appWasForegrounded);
            try
            {
                if (!await CanDrawOver())
                {
                    Log.ForContext("Message", "Draw Over not allowed").Information("Foreground Attempted");
                    return false;
                }

                if (_tspIntegrationService.CurrentTSP != null && !_tspIntegrationService.CurrentTSP.Configuration.IsForegroundIxvaNixForDecisions)
                {
                    Log.ForContext("Message", "TSP does not support foregrounding for decisions").Information("Foreground Attempted");
                    return false;
                }

                if (source is NotificationSource.Site)
                {
                    siteActive = true;
                }

                Log.Debug("Attempting to foreground IxvaNix");

                // The OR-assignment keeps the flag true once any call has succeeded, so a later
                // failed attempt still returns true until ReturnTspAppToForeGround, Start or
                // OnBackground clears it.
                _appWasForegrounded |= _nativeInteractionService.ForeGroundIxvaNix();

                return _appWasForegrounded;
            }
            catch (Exception ex)
            {
                // Any exception is logged, reported to App Center and turned into false, so
                // callers treat it like a refused foreground.
                Log.Error(ex, "Exception");
                Crashes.TrackError(ex);
                return false;
            }
        }

        public async Task<bool> ReturnTspAppToForeGround(NotificationSource source, bool isInFullScreen)
        {
            Log.Debug("Entered with Source:{Source}, IsInFullScreen:{IsInFullScreen}, appWasForegrounded:{_appWasForegrounded}", source, isInFullScreen, _appWasForegrounded);
            try
            {
                // Cleared before the other checks, so a finished site releases its hold even when
                // this call then returns false.
                if (source is NotificationSource.Site)
                {
                    siteActive = false;
                }

                // Returns true only when every check passes: the app was foregrounded by this
                // class, it is full screen, and no site or alert is still active. Example: a Site
                // return while an alert is active clears siteActive, stops at the alert check and
                // leaves _appWasForegrounded set for a later call.
                if (!_appWasForegrounded)
                {
                    Log.Debug("App was not foregrounded by IxvaNix");
                    return false;
                }

                if (!isInFullScreen)
                {
                    Log.Debug("App is not currently full screen");
                    return false;
                }

                if (siteActive)
                {
                    Log.Debug("Site is still active");

                    return false;
                }

                if (alertActive)
                {
                    Log.Debug("Alert is still active");
                    return false;
                }

                // No native call is made here. With no TSP package name it only logs; otherwise it
                // sets IsAppLaunchedByTSP on the integration service. In both cases it clears the
                // flag and returns true.
                if (string.IsNullOrEmpty(_tspIntegrationService.CurrentTSP?.PackageName))
                {
                    Log.Debug("Backgrounding IxvaNix");
                }
                else
                {
                    Log.Debug("Setting IsAppLaunchedByTSP to return after DriveModePage appears");

                    _tspIntegrationService.IsAppLaunchedByTSP = true;
                }

                // Tell the app it should not return to foreground on navigating to a new page, eg drive mode
                _appWasForegrounded = false;

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception");
                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Used to let the orchestrator know there are alerts that should be shown to the driver
        /// When an alert is shown, we should not close our app automatically.
        /// </summary>
        /// <param name="alertsActive"></param>
        public void UpdateAlertsActiveState(bool alertsActive)
        {
            this.alertActive = alertsActive;
        }

        private async Task<bool> CanDrawOver()
        {
            // The setting is checked first, so the native permission is not queried when the
            // feature is switched off.
            var drawOverNotificationsEnabled = (await _appSettingsService.GetGlobalSetting("EnableDrawOverAlerts")).AsBoolean();
            if (drawOverNotificationsEnabled == false)
            {
                return false;
            }

            return await _nativeInteractionService.CheckForDrawOverAppPermission();
        }
    }
}
