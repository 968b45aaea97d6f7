/*
 * Turns a hand-off from a telematics provider (TSP) into an authenticated, assigned vehicle and a
 * driving-mode session, and hands control back to the provider when driving-mode events arrive. A
 * TSP object is built either by matching a deep-link URI against the repository's provider
 * configurations or from one configuration. It is then passed to IntegrateTSP, which on the main
 * thread stores provider settings, authenticates the VIN, assigns the vehicle and navigates
 * onward, reporting progress and handled errors through MessagingCenter. A processing flag blocks
 * overlapping integrations. CurrentTSP and PreviousTSP let a repeated hand-off be ignored while
 * already driving.
 */
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Implementation.Exceptions;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
using IxvaNix.Bypass.Mobile.Core.Implementation.TelematicsServiceProviders;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Interfaces.TelematicsServiceProviders;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Routing;
using IxvaNix.Bypass.Mobile.Core.Security;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using ITelematicsIntegrationRouter = IxvaNix.Bypass.Mobile.Core.Routing.ITelematicsIntegrationRouter;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class TSPIntegrationService : ITSPIntegrationService
    {
        private const string launchIntentIntegrationServiceName = "TSPIntegrationService";

        private readonly IAppSettingsService _appSettingsService;
        private readonly IVehicleAuthenticationService _vehicleAuthService;
        private readonly ITelematicsIntegrationRouter _telematicsIntegrationRouter;
        private readonly IVehicleService _vehicleService;
        private readonly IEULAAckUIService _eulaAckUiService;
        private readonly IVehicleRepository _vehicleRepository;
        private readonly IDrivingModeRouter _drivingModeRouter;
        protected readonly ITspConfigurationRepository _tspConfigurationRepository;
        private readonly INativeInteractionService _nativeInteractionService;
        /// <summary>
        /// True while IntegrateTSP is running: set by ResetIntegrationState and cleared in
        /// IntegrateTSP's finally block, so a call made in the meantime returns false at once.
        /// </summary>
        private bool serviceIsProcessing;
        /// <summary>
        /// Built from the TSP's VIN during IntegrateTSP and reused later by NavigateToDrivingMode;
        /// it stays null until an integration gets past the navigation setup.
        /// </summary>
        private Vehicle Vehicle { get; set; }
        public string VehicleName { get; set; }

        public ITSP PreviousTSP { get; private set; }
        private ITSP _currentTSP;
        public ITSP CurrentTSP
        {
            get
            {
                return _currentTSP;
            }
            // Each assignment moves the old value into PreviousTSP, so after integrating A and
            // then B, PreviousTSP is A; IntegrateTSP compares the two to detect a repeat. It also
            // starts an AppCenter provider refresh without awaiting it.
            private set
            {
                PreviousTSP = _currentTSP;
                _currentTSP = value;
                AsyncHelper.FireAndForget(() => AppCenterManager.Current.Init(refreshUser: false, refreshProvider: true, refreshDevice: false));
            }
        }

        /// <summary>
        /// With no current TSP or configuration this is a new TelematicsProvider, the enum's zero
        /// value, which Signout compares against None.
        /// </summary>
        public TelematicsProvider Provider => CurrentTSP?.Configuration?.Provider ?? new TelematicsProvider();
        /// <summary>
        /// The flag lives on the router rather than here, so it is shared with any other code that
        /// reads or writes the router.
        /// </summary>
        public bool IsAppLaunchedByTSP
        {
            get
            {
                return _telematicsIntegrationRouter.IsAppLaunchedByTSP;
            }
            set
            {
                _telematicsIntegrationRouter.IsAppLaunchedByTSP = value;
            }
        }

        /// <summary>
        /// Reset to false at the start of each integration and set by OnDrivingMode, so
        /// HandleOnDriveMode runs at most once per integration.
        /// </summary>
        public bool HasSentBackToTSPOnce { get; private set; }

        public TSPIntegrationService(IAppSettingsService appSettingsService,
                                     IVehicleAuthenticationService vehicleAuthService,
                                     ITelematicsIntegrationRouter telematicsIntegrationRouter,
                                     IVehicleService vehicleService,
                                     IEULAAckUIService eulaAckUIService,
                                     IVehicleRepository vehicleRepository,
                                     IDrivingModeRouter drivingModeRouter,
                                     ITspConfigurationRepository tspConfigurationRepository,
                                     INativeInteractionService nativeInteractionService)
        {
            _appSettingsService = appSettingsService;
            _vehicleAuthService = vehicleAuthService;
            _telematicsIntegrationRouter = telematicsIntegrationRouter;
            _vehicleService = vehicleService;
            _eulaAckUiService = eulaAckUIService;
            _vehicleRepository = vehicleRepository;
            _drivingModeRouter = drivingModeRouter;
            _tspConfigurationRepository = tspConfigurationRepository;
            _nativeInteractionService = nativeInteractionService;

            // Both handlers receive messages from any IDrivingModeRouter sender, with this
            // instance as the subscriber.
            MessagingCenter.Subscribe<IDrivingModeRouter>(this, "DRIVING_MODE_PAGE_OPENED_AFTER_ALERTS_CLEARED", OnDrivingModeAlertsCleared);
            MessagingCenter.Subscribe<IDrivingModeRouter>(this, "DRIVING_MODE_PAGE_OPENED", OnDrivingMode);
        }

        private async Task StoreProviderInfoInSettings(TelematicProviderConfiguration providerInfo)
        {
            // Provider name and package are saved as global settings before authentication, so
            // they are stored even if authentication later fails.
            await _appSettingsService.SaveGlobalSetting("TelematicsProvider", providerInfo.Provider.ToString());
            await _appSettingsService.SaveGlobalSetting("TelemematicsPackage", providerInfo.PackageName);
        }

        private async Task<AuthenticationResult> AuthenticateVehicle(string vin, TelematicProviderConfiguration providerInfo)
        {
            return await _vehicleAuthService.Authenticate(vin, providerInfo.Provider, false);
        }

        private async Task AssignVehicle(string vin, TelematicProviderConfiguration providerInfo, Vehicle vehicle)
        {
            // A DeviceId of 0 is treated as unset, and the device id and type are looked up by VIN
            // before assignment; a vehicle created in IntegrateTSP carries only the VIN.
            if(vehicle.DeviceId == 0)
            {
                var deviceType = await _vehicleService.GetDeviceType(vehicle.Vin);

                vehicle.DeviceId = deviceType.DeviceId;
                vehicle.DeviceType = deviceType.DeviceType;
            }
            await _vehicleService.Assign(vehicle);
            // Source is the uppercased provider name, e.g. Geotab gives "GEOTAB"; a null
            // providerInfo gives an empty string.
            var tspInfo = new TSPInfo()
            {
                Vin = vin,
                Source = providerInfo?.Provider.ToString().ToUpper() ?? ""
            };
            await _vehicleRepository.PostTSP(tspInfo);
        }

        private async Task NavigateToErrorPage(TelematicsIntegrationErrorType error)
        {
            await _telematicsIntegrationRouter.NavigateToErrorPage(error);
        }

        /// <summary>
        /// Only ErrorRetrievingVinFromProviderException maps to TelematicsVin; every other
        /// exception shows the Unknown error.
        /// </summary>
        public async Task NavigateToErrorPage(Exception exception, ITSP tsp)
        {
            var error = TelematicsIntegrationErrorType.Unknown;

            if (exception is ErrorRetrievingVinFromProviderException)
                error = TelematicsIntegrationErrorType.TelematicsVin;

            await _telematicsIntegrationRouter.NavigateToErrorPage(error);
        }

        private void SendHandledErrorNotification(TelematicsIntegrationErrorType errorType)
        {
            // Known failures are reported to subscribers of "TPSHandledError" with the error type,
            // instead of navigating to the error page.
            MessagingCenter.Send(this, "TPSHandledError", errorType);
        }

        public void UpdateProgress(double progressTotal)
        {
            // Sends a fraction from 0 to 1; IntegrateTSP steps it through 0.1, 0.2, 0.3, 0.7 and
            // 1.
            MessagingCenter.Send(this, "TPSAuthProgress", progressTotal);
        }

        /// <summary>
        /// Marks an integration as running; only the finally block in IntegrateTSP clears the flag
        /// again.
        /// </summary>
        private void ResetIntegrationState()
        {
            this.serviceIsProcessing = true;
        }

        public virtual async Task<ITSP> GetTSPFromUri(Uri uri)
        {
            Log.Debug($"Entering {GetType().Name}.GetTSPFromUri");

            var uriString = uri.ToString();
            var configs = await _tspConfigurationRepository.GetTelematicsProviders();

            // The first configuration whose IsDeepLinkMatch accepts the full URI string wins, in
            // repository order; if none match, the method returns null.
            foreach(var config in configs)
            {
                if(config.IsDeepLinkMatch(uriString))
                {
                    Log.Debug($"GetTSPFromUri(): Matching tsp found: {Enum.GetName(typeof(TelematicsProvider), config.Provider)}");

                    // Pedigree and Geotab TSPs also receive the URI; any other matched provider
                    // gets a plain BaseTSP built from its configuration.
                    ITSP tsp = config.Provider switch
                    {
                        TelematicsProvider.Pedigree_Scoutr => new PedigreeTSP(config, uri),
                        TelematicsProvider.Geotab => new GeotabTSP(config, uri),
                        _ => new BaseTSP(config),
                    };

                    // Initialize is awaited before returning, so the caller receives a TSP that is
                    // ready to use.
                    await tsp.Initialize();

                    return tsp;
                }
            }

            return null;
        }

        /// <summary>
        /// Only OpenCab, Pedigree (with no URI) and Omnitracs are built here. A null configuration
        /// or any other provider yields null, unlike GetTSPFromUri, which falls back to BaseTSP.
        /// </summary>
        public virtual async Task<ITSP> GetTSPFromProviderConfiguration(TelematicProviderConfiguration config)
        {
            if (config == null)
                return null;

            ITSP tsp;

            switch (config.Provider)
            {
                case TelematicsProvider.OpenCab:
                    tsp = new OpenCabTSP(config);
                    break;
                case TelematicsProvider.Pedigree_Scoutr:
                    tsp = new PedigreeTSP(config, null);
                    break;
                case TelematicsProvider.Omnitracs_OTR:
                    tsp = new OmnitracsTSP(config);
                    break;
                default:
                    return null;
            };

            await tsp.Initialize();

            return tsp;
        }

        public async Task<bool> IntegrateTSP(ITSP tsp)
        {
            // While another integration is running, the call returns false and does nothing.
            if (this.serviceIsProcessing)
            {
                Log.Debug("Service is already processing. Returning.");
                return false;
            }

            this.ResetIntegrationState();

            // The whole flow runs on the UI thread because it navigates; the boolean comes from
            // the inner lambda.
            return await Device.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    Log.Debug($"Setting current tsp to: {Enum.GetName(typeof(TelematicsProvider), tsp.Configuration.Provider)}. VIN: {tsp?.VIN}");
                    var isDrivingMode = await _drivingModeRouter.CheckIsInDrivingMode();
                    var propertyEnriched = new Dictionary<string, string>
                    {
                        { "EventDateTime", DateTime.UtcNow.ToString() },
                        { "TelematicsProvider", tsp?.TelematicsProvider.ToString() },
                        { AppConstants.Settings.Vin, tsp?.VIN },
                        { "IsDriveMode",isDrivingMode.ToString() }
                    };
                    var logger = Log.ForContext(PropertyEnricher.Create(propertyEnriched));

                    // CurrentTSP is set before the repeat check so that PreviousTSP holds the
                    // prior TSP, and it stays set even on the early return. Example: already in
                    // driving mode for Geotab with VIN "abc", a new Geotab hand-off with "ABC"
                    // matches case-insensitively and returns false without authenticating again.
                    CurrentTSP = tsp;
                    if (isDrivingMode && PreviousTSP?.TelematicsProvider == CurrentTSP.TelematicsProvider
                        && string.Equals(PreviousTSP.VIN, CurrentTSP.VIN, StringComparison.OrdinalIgnoreCase))
                    {
                        logger.ForContext("Message", "Already in driving mode for TSP and Vin. Returning.").Information("Integrating TSP");
                        return false;
                    }

                    logger.Information("Integrating TSP");


                    // Cleared so that OnDrivingMode hands back to this TSP once more for the new
                    // integration.
                    HasSentBackToTSPOnce = false;

                    Log.Verbose("Before TryExitDrivingMode");
                    await _drivingModeRouter.TryExitDrivingMode(navigate: true); //stop the currently running driving service in case it is in drive mode
                    Log.Verbose("Navigating to TSPIntegrationPage");
                    await _telematicsIntegrationRouter.NavigateToTSPIntegrationPage();

                    // Replaces the IMultipleDeviceService registration with a
                    // TelematicsMultipleDeviceService instance, so later resolutions in the app
                    // get the telematics variant.
                    FreshMvvm.FreshIOC.Container.Unregister<IMultipleDeviceService>();
                    FreshMvvm.FreshIOC.Container.Register<IMultipleDeviceService>(FreshMvvm.FreshIOC.Container.Resolve<TelematicsMultipleDeviceService>());

                    UpdateProgress(0.1);

                    Vehicle = new Vehicle
                    {
                        Vin = tsp.VIN
                    };

                    // Without a network connection, the handled error is sent and false is
                    // returned before any settings are stored.
                    if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                    {
                        SendHandledErrorNotification(TelematicsIntegrationErrorType.NoNetwork);
                        return false;
                    }

                    UpdateProgress(0.2);
                    await StoreProviderInfoInSettings(tsp.Configuration);

                    UpdateProgress(0.3);
                    var authenticationResult = await AuthenticateVehicle(tsp.VIN, tsp.Configuration);

                    UpdateProgress(0.7);
                    // There are three outcomes. If authenticated, the vehicle is assigned and
                    // driving mode opens only when the EULA check returns true. An empty
                    // ErrorMessage gives AssignmentError, and any other message gives
                    // OverrideError. All three return true, so true means the flow finished, not
                    // that it succeeded.
                    if (authenticationResult.IsAuthenticated)
                    {
                        await AssignVehicle(tsp.VIN, tsp.Configuration, Vehicle);
                        UpdateProgress(1);
                        Log.ForContext(AppConstants.Settings.Vin, tsp.VIN).Information("Authenticated VIN");

                        if (await _eulaAckUiService.CheckForEulaAcceptance() == true)
                        {
                            await _telematicsIntegrationRouter.NavigateToDrivingMode(Vehicle, CurrentTSP);
                        }
                    }
                    else if (string.IsNullOrEmpty(authenticationResult.ErrorMessage))
                    {
                        SendHandledErrorNotification(TelematicsIntegrationErrorType.AssignmentError);
                    }
                    else
                    {
                        SendHandledErrorNotification(TelematicsIntegrationErrorType.OverrideError);
                    }

                    return true;
                }
                catch (VehicleNotFoundException vnfex)
                {
                    Log.Error(vnfex, "");
                    SendHandledErrorNotification(TelematicsIntegrationErrorType.VinNotFound);
                    return false;
                }
                catch (Exception e)
                {
                    Log.Error(e, "");
                    await this.NavigateToErrorPage(TelematicsIntegrationErrorType.Unknown);
                    return false;
                }
                finally
                {
                    // Runs on every path, including the early returns inside the lambda, so the
                    // next integration can start.
                    this.serviceIsProcessing = false;
                }
            });
        }

        public async Task UnassignVehicle()
        {
            await _vehicleService.Unassign();
        }

        public async Task Signout()
        {
            // Returns without doing anything when no TSP is current, because Provider then falls
            // back to the enum's zero value.
            if (Provider == TelematicsProvider.None)
                return;

            // Setting CurrentTSP to null moves the old TSP into PreviousTSP through the setter, so
            // PreviousTSP has to be cleared afterwards.
            this.CurrentTSP = null;
            this.PreviousTSP = null;

            await UnassignVehicle();

            var authenticationService = FreshMvvm.FreshIOC.Container.Resolve<IAuthenticationService>();
            await authenticationService.SignOut();
        }

        public async Task NavigateToDrivingMode()
        {
            await _telematicsIntegrationRouter.NavigateToDrivingMode(this.Vehicle, CurrentTSP);
        }
            
        /// <summary>
        /// An async void MessagingCenter handler: after the driving-mode alert queue clears,
        /// control passes to the TSP only if the app was launched by a TSP.
        /// </summary>
        private async void OnDrivingModeAlertsCleared(IDrivingModeRouter router)
        {
            Log.Debug("Handling OnAlertQueueCleared for TSP: {TSP}, IsAppLaunchedByTsp: {IsAppLaunchedByTsp} ReturnMode: {ReturnToTSPOnAlertQueueCleared}",
                CurrentTSP?.Name, IsAppLaunchedByTSP, CurrentTSP?.ReturnToTSPOnAlertQueueCleared);
            if (CurrentTSP == null || !IsAppLaunchedByTSP)
                return;

            await CurrentTSP.HandleOnAlertQueueCleared();
        }

        private async void OnDrivingMode(IDrivingModeRouter router)
        {

            Log.Debug("Handling OnDriveMode for TSP: {TSP}, HasSentBackToTSPOnce: {HasSentBackToTSPOnce} ReturnMode: {ReturnToTSPOnDriveMode}",
                            CurrentTSP?.Name, HasSentBackToTSPOnce, CurrentTSP?.ReturnToTSPOnDriveMode);
            if (CurrentTSP == null || HasSentBackToTSPOnce)
                return;
            // The flag is set before the await, so another message that arrives while
            // HandleOnDriveMode runs does not call it again.
            HasSentBackToTSPOnce = true;
            await CurrentTSP.HandleOnDriveMode();
        }
    }
}
