/*
 * Groups the authentication, app settings, site sync and vehicle services under one accessor.
 */
namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
	public interface ICoreServices
    {
		IAuthenticationService AuthenticationService { get; }

		IAppSettingsService AppSettingsService { get; }

		IOfflineSyncManager<Models.SiteSync> SiteSyncService { get; }

		IVehicleService VehicleService{ get; }
    }
}
