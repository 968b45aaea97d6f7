/*
 * Switches the app between the main navigation stack and a separate alert navigation stack while
 * in driving mode. Entering driving mode checks and logs permissions, assigns the vehicle, builds
 * the alert container once and pushes the driving-mode page. Presenting and dismissing alerts only
 * go to the IDrivingModeStateService queues. When that service sends "PROCESS_ALERTS_QUEUE",
 * ExecuteRoutingLogic compares the service's current alert with the last one routed and shows a
 * site page, an alert page, or MainNavigation. While backgrounded no routing happens until
 * OnForeground runs a pass.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Interfaces.TelematicsServiceProviders;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Routing;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
using IxvaNix.Bypass.Mobile.UI.Pages;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using FreshMvvm;
using Xamarin.Essentials;
using Xamarin.Forms;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using Serilog;
using Microsoft.AppCenter.Analytics;
using CorePermissions = IxvaNix.Bypass.Mobile.Core.Implementation.Permissions;

namespace IxvaNix.Bypass.Mobile.UI.Routing
{
    public class DrivingModeRouter : BaseRouter, IDrivingModeRouter
    {
        /// <summary>
        /// Reset at the start of each routing pass and set when a root switch is scheduled. Only
        /// the Alert branch checks it before scheduling a switch to AlertNavigation.
        /// </summary>
        bool _didSwitchRootAlready = false;
        private Dictionary<string, bool> _alertTypeSettings = new Dictionary<string, bool>();
        /// <summary>
        /// The alert last routed to. ExecuteRoutingLogic compares it with the service's current
        /// alert to skip repeat navigation. PresentDrivingModeInterface clears it, so the next pass
        /// routes any alert the service holds.
        /// </summary>
        IAlert _currentAlert = null;
        private readonly IPermissionsUIService _permissionsUIService;
        private readonly IRemoteConfigurationService _remoteConfigurationService;
        private IVehicleService _vehicleService;
        private readonly IDrivingModeStateService _drivingModeStateService;
        /// <summary>
        /// While true, ExecuteRoutingLogic returns at once. OnBackground sets it; OnForeground and
        /// entering driving mode clear it.
        /// </summary>
        bool _isBackground = false;

        FreshNavigationContainer _alertNavigationContainer;

        public FreshNavigationContainer AlertNavigationContainer
        {
            get => _alertNavigationContainer;
            // Assigning the same container again is a no-op; otherwise a change notification named
            // AlertNavigationContainer is raised.
            set
            {
                if (Equals(_alertNavigationContainer, value))
                {
                    return;
                }

                _alertNavigationContainer = value;
                RaisePropertyChanged("AlertNavigationContainer");
            }
        }

        public IAlert CurrentAlert => _currentAlert;

        public DrivingModeRouter(IVehicleService vehicleService,
            IPermissionsUIService permissionsUIService,
            IRemoteConfigurationService remoteConfigurationService,
            IDrivingModeStateService drivingModeStateService)
        {
            _vehicleService = vehicleService;
            _permissionsUIService = permissionsUIService;
            _remoteConfigurationService = remoteConfigurationService;
            _drivingModeStateService = drivingModeStateService;

            // Each queue signal from the state service starts a routing pass through
            // AsyncHelper.FireAndForget rather than awaiting it inside the subscriber.
            MessagingCenter.Subscribe<IDrivingModeStateService>(this, "PROCESS_ALERTS_QUEUE", _ =>
            {
                AsyncHelper.FireAndForget(ExecuteRoutingLogic);
            });
        }

        /// <summary>
        /// Returns true when not in driving mode or when the exit succeeds. An exception from
        /// ExitDrivingMode is logged and gives false instead of propagating.
        /// </summary>
        public async Task<bool> TryExitDrivingMode(bool navigate = true)
        {
            var isInDrivingMode = await CheckIsInDrivingMode();
            if (!isInDrivingMode)
            {
                return true;
            }

            try
            {
                await ExitDrivingMode(navigate);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error exiting driving mode");
            }

            return false;
        }

        /// <summary>
        /// Order: listeners get DRIVING_MODE_PAGE_CLOSED, then a routing pass runs while driving
        /// mode is still enabled, then remote-config refresh stops and the flag is cleared. Only
        /// after that, if navigate is true, the landing page becomes the MainNavigation root.
        /// </summary>
        public async Task ExitDrivingMode(bool navigate = true)
        {
            Log.Debug("Exiting driving mode with current navigation service {CurrentNavigationServiceName}", CurrentNavigationServiceName);
            MessagingCenter.Send<IDrivingModeRouter>(this, "DRIVING_MODE_PAGE_CLOSED");

            await ExecuteRoutingLogic();

            await _remoteConfigurationService.StopRefreshService();

            // The assigned vehicle is read before driving mode is turned off, and it is handed to
            // the landing page model.
            var _currentVehicle = await _vehicleService.GetAssigned();
            await _drivingModeStateService.SetDrivingMode(false);

            if (navigate)
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    var _landingPage = FreshPageModelResolver.ResolvePageModel<LandingPageModel>(_currentVehicle);

                    ChangeRootNavigation(_landingPage, "MainNavigation");
                    await ((NavigationPage)App.MainNavigationContainer).PopAsync();
                });
            }
        }

        public async Task PresentDrivingModeInterface(Vehicle currentVehicle, ITSP currentTSP)
        {
            Log.Debug("Entered with currentVehicle: {CurrentVehicle} and tsp {CurrentTSP}", currentVehicle?.ToString() ?? "NULL", currentTSP?.ToString() ?? "NULL");

            // This result alone decides the branch below; the four statuses fetched next are used
            // only for logging.
            var isRequiredPermissionsEnabled = await _permissionsUIService.EnsureRequiredPermissions(currentTSP?.Configuration, false, false);

            // The positions 0 to 3 in permissionStatuses follow the order of this WhenAll call,
            // and the property names below depend on that order.
            var permissionStatuses = await Task.WhenAll(
                Permissions.CheckStatusAsync<CorePermissions.NotificationsPermission>(),
                Permissions.CheckStatusAsync<CorePermissions.DrawOverPermission>(),
                Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>(),
                Permissions.CheckStatusAsync<Permissions.LocationAlways>());

            // Copies the app-wide analytics properties and adds the VIN ("null" when there is no
            // vehicle) and each permission status. These are attached to the log entry as
            // structured properties.
            var analyticsProperties = new Dictionary<string, string>(AppCenterManager.Current.Properties)
            {
                {
                    AppConstants.Settings.Vin,
                    currentVehicle?.Vin ?? "null"
                },
                {
                    "NotificationsPermStatus",
                    permissionStatuses[0].ToString()
                },
                {
                    "DrawOverPermStatus",
                    permissionStatuses[1].ToString()
                },
                {
                    "LocationWhenInUsePermStatus",
                    permissionStatuses[2].ToString()
                },
                {
                    "LocationAlwaysPermStatus",
                    permissionStatuses[3].ToString()
                }
            };
            Log.ForContext(PropertyEnricher.Create(analyticsProperties))
                .Information("Attempting to enter drive mode. Permissions enabled {isRequiredPermissionsEnabled}", isRequiredPermissionsEnabled);

            // Without the required permissions, any active driving mode is left and a "Permission
            // Check Failed" event is tracked. Errors from the event are only logged. The landing
            // page then becomes the MainNavigation root.
            if (!isRequiredPermissionsEnabled)
            {
                Log.Debug("Not all required permissions granted");

                await TryExitDrivingMode();

                try
                { 
                    var eventProperties = new Dictionary<string, string>(AppCenterManager.Current.Properties)
                    {
                        { 
                            AppConstants.Settings.Vin, currentVehicle?.Vin ?? "null" 
                        }
                    };
                    eventProperties["TelematicsProvider"] = currentTSP?.TelematicsProvider.ToString() ?? "null";
                    Analytics.TrackEvent("Permission Check Failed", eventProperties);
                }
                catch (Exception e)
                {
                    Log.Error(e, "An error occurred");
                }

                await this.ChangeRootNavigationAsync<LandingPageModel>("MainNavigation", currentVehicle);

                return;
            }

            Log.Debug("All required permissions granted");

            await _vehicleService.Assign(currentVehicle);

            // The alert container is built once, rooted at an AlertPage over an empty Alert, and
            // reused by later entries. ExecuteRoutingLogic inserts new pages before that root.
            if (AlertNavigationContainer == null)
            {
                var pageModel = new Alert();
                var page = FreshPageModelResolver.ResolvePageModel<AlertPageModel>(pageModel);
                AlertNavigationContainer = new FreshNavigationContainer(page, "AlertNavigation");
            }

            // Makes sure the landing page is on top of MainNavigation before the driving-mode page
            // is pushed over it.
            if (!this.IsPageTopOfStack<LandingPage>())
            {
                await this.ChangeRootNavigationAsync<LandingPageModel>("MainNavigation", currentVehicle);
            }

            // CoreMethods is rebuilt around the page now current in the main container. The push
            // below and later root switches go through it.
            CoreMethods = new PageModelCoreMethods(((NavigationPage)App.MainNavigationContainer).CurrentPage,
                ((NavigationPage)App.MainNavigationContainer).CurrentPage.BindingContext as FreshBasePageModel);

            _currentAlert = null;
            _alertTypeSettings = _alertTypeSettings ?? new Dictionary<string, bool>();

            await CoreMethods.PushPageModel<DrivingModePageModel>(currentVehicle, false, true);

            // The flag is set only after the push, so routing passes that run before this point
            // return early.
            await _drivingModeStateService.SetDrivingMode(true);
            _isBackground = false;
        }

        /// <summary>
        /// The present and dismiss methods only forward to the state service and do not navigate.
        /// Screen changes happen in ExecuteRoutingLogic.
        /// </summary>
        public Task PresentSiteJourneyInterface(SiteSync site)
        {
            return _drivingModeStateService.QueueSiteAlert(site);
        }

        public Task PresentAlertInterface(Alert alert)
        {
            return _drivingModeStateService.QueueSafetyAlert(alert);
        }

        public Task DismissSiteJourneyInterface(SiteSync site)
        {
            return _drivingModeStateService.DismissSiteAlert(site);
        }

        public Task DismissAlertInterface(Alert alert)
        {
            return _drivingModeStateService.DismissSafetyAlert(alert);
        }

        public void OnBackground()
        {
            _isBackground = true;
        }

        /// <summary>
        /// The flag is cleared before the pass so it can route to an alert that became current
        /// while backgrounded. The pass runs on the thread pool, and each UI change inside it is
        /// dispatched to the main thread.
        /// </summary>
        public void OnForeground()
        {
            _isBackground = false;
            Task.Run(ExecuteRoutingLogic);
        }

        public void Start()
        {

        }

        /// <summary>
        /// Returns early when backgrounded, outside driving mode, or when the target is the alert
        /// already routed. Otherwise it records the target and picks a case by type. A SiteSync
        /// shows the weigh station page, and an Alert shows the alert page. Null or any other type
        /// returns to MainNavigation if that container is not already active.
        /// </summary>
        private async Task ExecuteRoutingLogic()
        {
            Log.Verbose("Executing routing logic. IsBackground: {isBackground} IsDrivingModeEnabled: {IsDrivingModeEnabled}", _isBackground, _drivingModeStateService.IsDrivingModeEnabled());

            if (_isBackground || !_drivingModeStateService.IsDrivingModeEnabled())
            {
                return;
            }

            _didSwitchRootAlready = false;

            IAlert tgt = _drivingModeStateService.CurrentAlert;

            Log.Debug("Executing routing logic with CurrentAlert: {CurrentAlert} TargetAlert: {TargetAlert} TargetAlertCategory: {Category}", _currentAlert?.Id ?? "NULL", tgt?.Id ?? "NULL", tgt?.AlertTypeCategory ?? "N/A");

            // Both sides are typed IAlert, so this compares references. An equal alert held in a
            // different object still counts as a change.
            if (_currentAlert == tgt)
            {
                return;
            }

            // Recorded before the UI work is scheduled, so a pass arriving meanwhile with the same
            // target returns early.
            _currentAlert = tgt;

            switch (tgt)
            {
                case SiteSync site:
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Log.Information("Showing Site {SiteName} | {AlertTypeCategory}({Id})", site.SiteName, tgt.AlertTypeCategory, tgt.Id);
                        // stick a page in there to act as the root page while we push the
                        // site page (which is normally the root page) on to the stack
                        // once we have popped to root we switch the root navigation.
                        AlertNavigationContainer.Navigation.InsertPageBefore(
                            FreshPageModelResolver.ResolvePageModel<WeighStationPageModel>(
                                _drivingModeStateService.CurrentSiteModel),
                            AlertNavigationContainer.RootPage);

                        // Example: a stack of [AlertPage] becomes [WeighStationPage, AlertPage]
                        // after the insert, and popping to root leaves [WeighStationPage] as the
                        // new root.
                        AlertNavigationContainer.PopToRootAsync().ContinueWith((t) =>
                        {
                            var exception = t.Exception;

                            // The switch to AlertNavigation is scheduled only when another
                            // container is active. This branch sets the flag but does not check
                            // it.
                            if (CurrentNavigationServiceName != "AlertNavigation")
                            {
                                _didSwitchRootAlready = true;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    CoreMethods.SwitchOutRootNavigation("AlertNavigation");
                                });
                            }
                        });
                    });
                    break;

                case Alert alert:
                    Log.Information("Showing Alert {Name} | {AlertTypeCategory}({Id})", alert.Name, tgt.AlertTypeCategory, tgt.Id);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // stick a page in there to act as the root page while we push the
                        // alert page (which is normally the root page) on to the stack
                        // once we have popped to root we switch the root navigation.
                        AlertNavigationContainer.Navigation.InsertPageBefore(
                            FreshPageModelResolver.ResolvePageModel<AlertPageModel>(
                                _drivingModeStateService.CurrentSafetyModel),
                            AlertNavigationContainer.RootPage);

                        AlertNavigationContainer.PopToRootAsync().ContinueWith((t) =>
                        {
                            var exception = t.Exception;

                            // Unlike the site branch, this also skips the switch when the flag
                            // shows a switch was already scheduled in this pass.
                            if (CurrentNavigationServiceName != "AlertNavigation" && !_didSwitchRootAlready)
                            {
                                _didSwitchRootAlready = true;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    CoreMethods.SwitchOutRootNavigation("AlertNavigation");
                                });
                            }
                        });
                    });
                    break;

                // A null target (nothing queued) or any other IAlert type lands here.
                // DRIVING_MODE_ALERTS_CLEARED is sent only when the root actually switches back.
                default:
                    if (CurrentNavigationServiceName != "MainNavigation")
                    {
                        Log.Information("All alerts are cleared, switching back to MainNavigation");
                        _didSwitchRootAlready = true;
                        MessagingCenter.Send<IDrivingModeRouter>(this, "DRIVING_MODE_ALERTS_CLEARED");
                        Device.BeginInvokeOnMainThread(() => CoreMethods.SwitchOutRootNavigation("MainNavigation"));
                    }
                    break;
            }
        }

        public Task<bool> CheckIsInDrivingMode()
        {
            // Wraps the synchronous service flag in a completed task.
            return Task.FromResult(_drivingModeStateService.IsDrivingModeEnabled());
        }
    }
}
