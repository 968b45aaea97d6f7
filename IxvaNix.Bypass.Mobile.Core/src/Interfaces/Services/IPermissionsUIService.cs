using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    /// <summary>
    /// Contract for checking and requesting the runtime permissions the app needs, and for opening
    /// the app's settings page when a permission has been declined.
    /// </summary>
    public interface IPermissionsUIService
    {
        Task<bool> IsPermissionGranted(PPPermissions permission);
        Task<bool> IsAllPermissionGranted(TelematicProviderConfiguration config);
        /// <summary>
        /// An empty collection asks about no permissions, so callers should not read a true result
        /// as proof that any permission was checked.
        /// </summary>
        Task<bool> IsAllPermissionGranted(IEnumerable<PPPermissions> permissionCollection);
        Task<bool> EnsurePermission(PPPermissions permissions, TelematicProviderConfiguration tspConfig, bool showSetting);
        /// <summary>
        /// The two flags govern what happens on a denial: whether the settings page is offered, and
        /// whether the remaining permissions are still requested.
        /// </summary>
        Task<bool> EnsureRequiredPermissions(TelematicProviderConfiguration tspConfig, bool showUISettings, bool continueOnDeny);
        void ShowSettingsUI();

        /// <summary>
        /// Verify status of specified permission and return result. If the permissions is declined and
        /// <paramref name="showSettingsUI"/> param is <c>true</c> then use this service to show settings for the app instead of directly using Xamarin Essentials <see cref="Permissions.OpenAppSettings"/>.
        /// </summary>
        /// <typeparam name="T">Permission type</typeparam>
        /// <param name="showSettingsUI">Show settings for app.</param>
        /// <returns><c>true</c> if the permission is granted, otherwise <c>false</c></returns>
        Task<bool> HandleGenericPermission<T>(bool showSettingsUI) where T : Permissions.BasePermission, new();
    }
}
