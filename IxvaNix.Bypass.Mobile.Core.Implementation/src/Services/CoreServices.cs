using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    /// <summary>
    /// Hands out the services most page models and listeners need, as the container built them.
    /// </summary>
    public class CoreServices : ICoreServices
    {
        /// <summary>
        /// Nothing here checks the services for null, so a missing one only shows up when a caller
        /// uses its property. The properties are get-only and keep what the container passed.
        /// </summary>
        public CoreServices(IAuthenticationService authenticationService,
                            IAppSettingsService appSettingsService,
                            IOfflineSyncManager<SiteSync> siteSyncService,
                            IVehicleService vehicleService)
        {
            AuthenticationService = authenticationService;
            AppSettingsService = appSettingsService;
            SiteSyncService = siteSyncService;
            VehicleService = vehicleService;
        }

        public IAuthenticationService AuthenticationService { get; }

        public IAppSettingsService AppSettingsService { get; }

        public IOfflineSyncManager<SiteSync> SiteSyncService { get; }

        public IVehicleService VehicleService { get; }
    }
}
