/*
 * Runs the sign-in-to-driving-mode flow after a telematics launch. Callers set VehicleName and
 * Provider, then call Init. Init signs in if needed, stores the provider, looks up and checks the
 * VIN, fetches the device type and assigns the vehicle. Each step that fails clears _isInitialized
 * and sends the router to its own error page. Driving mode opens only when no step failed. The
 * instance is shared through the lazily created Current.
 */
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Resources;
using IxvaNix.Bypass.Mobile.Core.Routing;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers
{
    public class TelematicsIntegrationManager : ITelematicsIntegrationManager
    {
        private ITelematicsService _telematicsService;
        private IAuthenticationService _authService;
        private IAppSettingsService _appSettingsService;
        private IVehicleService _vehicleService;
        private ITelematicsIntegrationRouter _telematicsIntegrationRouter;
        private IPermissionsService _permissionsService;
        private static ITelematicsIntegrationManager _current;

        public bool IsAuthenticated { get; set; }

        public string VehicleName { get; set; }

        public Vehicle Vehicle { get; set; }

        public TelematicsProvider Provider { get; set; }

        /// <summary>
        /// Built on first read and reused after that, so every caller shares the same Vehicle and
        /// state. Instances created with new don't take part in this sharing.
        /// </summary>
        public static ITelematicsIntegrationManager Current => CreateInstance();

        /// <summary>
        /// Init sets this to true again at its start, and any failing step sets it to false.
        /// </summary>
        private bool _isInitialized = true;

        /// <summary>
        /// Every service is resolved from FreshIOC here, so all of them must be registered before
        /// Current is first read.
        /// </summary>
        public TelematicsIntegrationManager()
        {
            _telematicsService = FreshIOC.Container.Resolve<ITelematicsService>();
            _authService = FreshIOC.Container.Resolve<IAuthenticationService>();
            _appSettingsService = FreshIOC.Container.Resolve<IAppSettingsService>();
            _vehicleService = FreshIOC.Container.Resolve<IVehicleService>();
            _telematicsIntegrationRouter = FreshIOC.Container.Resolve<ITelematicsIntegrationRouter>();
            _permissionsService = FreshIOC.Container.Resolve<IPermissionsService>();

            Vehicle = new Vehicle();
        }

        /// <summary>
        /// The steps always run in this order. GetVin fills Vehicle.Vin, which GetDeviceType and
        /// AssignVehicle check before they do anything. If IsAuthenticated is already true, a
        /// repeat call skips sign-in.
        /// </summary>
        public async Task Init()
        {
            _isInitialized = true;
            if (!IsAuthenticated)
                IsAuthenticated = await Authenticate();

            await SaveProvider();
            await GetVin();
            await GetDeviceType();
            await AssignVehicle();
            if (_isInitialized)
                NavigateToDrivingMode();
        }

        static ITelematicsIntegrationManager CreateInstance()
        {
            if (_current == null)
                _current = new TelematicsIntegrationManager();
            return _current;
        }

        private async Task<bool> Authenticate()
        {
            // A missing setting and an empty username both end in the LOGIN error without trying
            // to sign in.
            AppSetting loginSetting = await _appSettingsService.GetGlobalSetting(AppSettingName.LastLoginUsername.ToString());
            if (string.IsNullOrEmpty(loginSetting?.Value))
            {
                _isInitialized = false;
                NavigateToErrorPage(TelematicsIntegrationErrorType.LOGIN);
                return false;
            }
            var isSuccess = await _authService.SignIn(loginSetting.Value);
            // A failed sign-in clears the flag and shows the login error, like a missing username.
            if (!isSuccess)
            {
                _isInitialized = false;
                NavigateToErrorPage(TelematicsIntegrationErrorType.LOGIN);
                return false;
            }
            return true;
        }

        private async Task SaveProvider()
        {
            await _appSettingsService.SaveGlobalSetting(AppSettingName.TelematicsProvider.ToString(), Provider.ToString());
        }

        private async Task GetVin()
        {
            // VehicleName is passed on unchanged, so it must be set before Init.
            var vinResult = await _telematicsService.GetVin(VehicleName);
            if (vinResult == null || vinResult.Vin == null)
            {
                _isInitialized = false;
                NavigateToErrorPage(TelematicsIntegrationErrorType.VIN);
                return;
            }
            // For example, a 17-character alphanumeric value passes. A 15-character value, or one
            // with a hyphen, goes to INVALID_VIN.
            Regex regex = new Regex(@"^[a-zA-Z0-9]{16,20}$"); //match alphanumeric chars with length from 16 to 20
            if (!regex.IsMatch(vinResult.Vin))
            {
                _isInitialized = false;
                NavigateToErrorPage(TelematicsIntegrationErrorType.INVALID_VIN);
                return;
            }
            // Vin is set only after it passes validation, so a failed lookup leaves it unset for
            // the steps that follow.
            Vehicle.Vin = vinResult.Vin;
            Vehicle.LicensePlate = vinResult.LicensePlate;
        }

        private async Task GetDeviceType()
        {
            // With no VIN this step does nothing, so a VIN failure shows one error page and not a
            // second VEHICLE_PROFILE one.
            if (Vehicle.Vin == null) return;
            var deviceType = await _vehicleService.GetDeviceType(Vehicle.Vin);
            if (deviceType == null)
            {
                _isInitialized = false;
                NavigateToErrorPage(TelematicsIntegrationErrorType.VEHICLE_PROFILE);
                return;
            }
            Vehicle.DeviceId = deviceType.DeviceId;
            Vehicle.DeviceType = deviceType.DeviceType;
        }

        private async Task AssignVehicle()
        {
            if (Vehicle.Vin == null) return;
            await _vehicleService.Assign(Vehicle);
        }

        private void NavigateToDrivingMode()
        {
            // Asks for always-on location access if it isn't granted yet, then opens driving mode
            // with the filled-in Vehicle.
            _permissionsService.IsLocationAllowed(true);
            _telematicsIntegrationRouter.NavigateToDrivingMode(Vehicle, null);
        }

        private void NavigateToErrorPage(TelematicsIntegrationErrorType error)
        {
            _telematicsIntegrationRouter.NavigateToErrorPage(error);
        }
    }
}
