/*
 * Checks and requests device permissions for the app's permission kinds. Each kind maps to one or
 * two Xamarin.Essentials permission types, or to the custom draw-over and notification
 * permissions. Plain status checks go through GetPermissionStatus. Requests go through
 * RequestPermission, which first stores a "HasAsked" flag in global settings so
 * HandleGenericPermission can later tell a never-asked permission from a permanently blocked one
 * and open system settings instead. Location and draw-over show popups on
 * App.MainNavigationContainer and wait for the popup's answer, and EnsureRequiredPermissions runs
 * notifications, location and draw-over in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Implementation.Permissions;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.UI.Extensions;
using IxvaNix.Bypass.Mobile.UI.Pages;
using Rg.Plugins.Popup.Extensions;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Permissions = Xamarin.Essentials.Permissions;

namespace IxvaNix.Bypass.Mobile.UI.Services
{
    public class PermissionsUIService : IPermissionsUIService
    {
        /// <summary>
        /// Holds the per-permission "HasAsked" flags and the "EnableDrawOverAlerts" choice, both as
        /// global settings.
        /// </summary>
        private readonly IAppSettingsService _appSettingsService;
        /// <summary>
        /// Used to ask the platform whether a permission is permanently blocked and whether
        /// draw-over is currently allowed.
        /// </summary>
        private readonly INativeInteractionService _nativeInteractionService;

        public PermissionsUIService(IAppSettingsService appSettingsService,
            INativeInteractionService nativeInteractionService)
        {
            _appSettingsService = appSettingsService;
            _nativeInteractionService = nativeInteractionService;
        }

        /// <summary>
        /// Location is granted only when both when-in-use and always are granted, and storage needs
        /// both read and write. The &amp;&amp; short-circuits, so the second check runs only if the
        /// first passed. Any value not listed in the switch falls through to false.
        /// </summary>
        public async Task<bool> IsPermissionGranted(PPPermissions permission)
        {
            switch (permission)
            {
                case PPPermissions.Location:
                    return await IsPermissionGranted<Permissions.LocationWhenInUse>() && await IsPermissionGranted<Permissions.LocationAlways>();
                case PPPermissions.Camera:
                    return await IsPermissionGranted<Permissions.Camera>();
                case PPPermissions.Storage:
                    return await IsPermissionGranted<Permissions.StorageRead>() && await IsPermissionGranted<Permissions.StorageWrite>();
                case PPPermissions.DrawOverApps:
                    return await IsPermissionGranted<DrawOverPermission>();
                case PPPermissions.Notifications:
                    return await IsPermissionGranted<NotificationsPermission>();
            }

            return false;
        }

        public async Task<bool> IsAllPermissionGranted(TelematicProviderConfiguration config)
        {
            // A null config, or a config whose RequiredPermissions is null, falls back to the
            // default permission list.
            var permissions = config?.RequiredPermissions ?? TelematicProviderConfigurationHelpers.DefaultPermissions;
            return await IsAllPermissionGranted(permissions);
        }

        public async Task<bool> IsAllPermissionGranted(IEnumerable<PPPermissions> permissionCollection)
        {
            // Select is lazy, so the checks only start when Task.WhenAll enumerates them, and then
            // they run together. An empty collection yields true, because All over no results is
            // true.
            var allCallbacks = permissionCollection.Select(p => IsPermissionGranted(p));
            var results = await Task.WhenAll(allCallbacks);

            return results.All(allowed => allowed);
        }

        public async Task<bool> EnsurePermission(PPPermissions permissions, TelematicProviderConfiguration tspConfig,
            bool showSetting)
        {
            var granted = false;
            // Each case stores its handler's result, and kinds not listed leave granted as false.
            // For storage, write is requested only after read was granted.
            switch (permissions)
            {
                case PPPermissions.Location:
                    granted = await HandleLocationPermission();
                    break;
                case PPPermissions.Storage:
                    granted = await HandleGenericPermission<Permissions.StorageRead>(showSetting);
                    if (granted)
                    {
                        granted = await HandleGenericPermission<Permissions.StorageWrite>(showSetting);
                    }

                    break;
                case PPPermissions.DrawOverApps:
                    granted = await HandleDrawOverPermissions(tspConfig);
                    break;
                case PPPermissions.Camera:
                    granted = await HandleGenericPermission<Permissions.Camera>(showSetting);
                    break;
                case PPPermissions.Notifications:
                    granted = await HandleGenericPermission<NotificationsPermission>(showSetting);
                    break;
            }

            return granted;
        }

        /// <summary>
        /// With continueOnDeny false, the first denial returns false and later permissions are
        /// never asked. With it true, every step still runs, but the result is still false if any
        /// required step failed. For example, notifications denied and location granted with
        /// continueOnDeny true asks for location and draw-over, then returns false.
        /// </summary>
        public async Task<bool> EnsureRequiredPermissions(TelematicProviderConfiguration tspConfig, bool showUISettings, bool continueOnDeny = false)
        {
            var isNotificationsEnabled = await EnsurePermission(PPPermissions.Notifications, tspConfig, showUISettings);
            if (!isNotificationsEnabled && !continueOnDeny)
            {
                return false;
            }
            
            var isLocationEnabled = await EnsurePermission(PPPermissions.Location, tspConfig, showUISettings);

            if (!isLocationEnabled && !continueOnDeny)
            {
                return false;
            }

            // We still want to check if this permission is enabled even if we continue on any potential deny only if the config dictates it.
            var isDrawOverRequired = tspConfig?.IsDrawOverRequired ?? false;
            // EnsurePermission runs before the || check, so the draw-over flow can still show its
            // popup when draw-over is not required. Its outcome only counts toward the result when
            // the config requires it.
            var isDrawOverEnabled = await EnsurePermission(PPPermissions.DrawOverApps, tspConfig, showUISettings) || !isDrawOverRequired;

            return isNotificationsEnabled && isLocationEnabled && isDrawOverEnabled;
        }

        public void ShowSettingsUI()
        {
            AppInfo.ShowSettingsUI();
        }

        private async Task<bool> IsPermissionGranted<T>()
            where T : Permissions.BasePermission, new()
        {
            var status = await GetPermissionStatus<T>();
            return status == PermissionStatus.Granted;
        }

        private async Task<PermissionStatus> GetPermissionStatus<T>() where T : Permissions.BasePermission, new()
        {
            var status = await Permissions.CheckStatusAsync<T>();
            Log.Verbose("Permission {PermissionName}: {Status}", typeof(T).Name, status.ToString());

            return status;
        }

        private async Task<PermissionStatus> RequestPermission<T>() where T : Permissions.BasePermission, new()
        {
            // The key embeds typeof(T), so each permission type gets its own flag. The flag is
            // saved before the system request, so it is recorded even if the request does not
            // complete.
            var permissionHasAskedKey = $"HasAsked{typeof(T)}";
            await _appSettingsService.SaveGlobalSetting(permissionHasAskedKey, "1");

            var status = await Permissions.RequestAsync<T>();
            Log.Verbose("Permission {PermissionName}: {Status}", typeof(T).Name, status.ToString());

            return status;
        }

        private async Task<bool> HasEverBeenRequested<T>() where T : Permissions.BasePermission, new()
        {
            var permissionHasAskedKey = $"HasAsked{typeof(T)}";
            var hasRequested = await _appSettingsService.GetGlobalSetting(permissionHasAskedKey);
            // Any non-blank stored value counts as "asked before"; a missing setting counts as
            // never asked.
            return !string.IsNullOrWhiteSpace(hasRequested?.Value);
        }

        public async Task<bool> HandleGenericPermission<T>(bool showSettingsUI) where T : Permissions.BasePermission, new()
        {
            var status = await GetPermissionStatus<T>();
            if (status == PermissionStatus.Granted)
            {
                return true;
            }

            // Settings are opened only when all three hold: asked before, reported permanently
            // blocked, and the caller allows it. Otherwise the system request is made again. When
            // settings are opened, status keeps its earlier non-granted value, so the method
            // returns false even if the user enables the permission there.
            var hasBeenAndroidRequested = await HasEverBeenRequested<T>();
            var permanentlyBlocked = await _nativeInteractionService.IsPermissionPermanentlyBlocked<T>();
            if (hasBeenAndroidRequested && permanentlyBlocked && showSettingsUI)
            {
                ShowSettingsUI();
            }
            else
            {
                status = await RequestPermission<T>();
            }

            return status == PermissionStatus.Granted;
        }

        private async Task<bool> HandleDrawOverPermissions(TelematicProviderConfiguration tspConfig)
        {
            // Draw-over is only handled on Android; every other platform reports false without
            // asking.
            if (Device.RuntimePlatform != Device.Android)
            {
                return false;
            }

            var isRequired = tspConfig?.IsDrawOverRequired ?? false;

            var drawOverPermissionAllowed = await _appSettingsService.GetGlobalSetting("EnableDrawOverAlerts");

            Log.Debug("Entered with tsp {0} and drawOverRequired setting {1}", Enum.GetName(typeof(TelematicsProvider), tspConfig?.Provider ?? (TelematicsProvider)0), drawOverPermissionAllowed?.Value ?? "NULL");

            // Returns early only when the stored choice parses as false and the provider does not
            // require draw-over. For example, "False" with no requirement returns false with no
            // popup, while "False" with a requirement, or a missing or unparseable value, goes on
            // to the check.
            if (bool.TryParse(drawOverPermissionAllowed?.Value, out var boolResult) && boolResult == false && isRequired == false)
            {
                return false;
            }
            
            var currentStatus = await _nativeInteractionService.CheckForDrawOverAppPermission();

            // When the platform already allows it, the stored choice is set to true so the early
            // exit above cannot apply later.
            if (currentStatus)
            {
                await _appSettingsService.SaveGlobalSetting("EnableDrawOverAlerts", bool.TrueString);
                return true;
            }
            
            // Any open popup is closed first so the permission popup is the one the user answers.
            await App.MainNavigationContainer.Navigation.TryPopPopupAsync();

            Log.Debug("Requesting draw over permission, permission required: {isRequired}", isRequired);
            var drawOverAppPermissionPage = new DrawOverAppPermissionsPage(true);

            await App.MainNavigationContainer.Navigation.PushPopupAsync(drawOverAppPermissionPage, false);
            var result = await drawOverAppPermissionPage.GetResult();
            var nativeStatus = await Permissions.CheckStatusAsync<DrawOverPermission>();

            Log.Information("Draw Over Permission Status: {result}", nativeStatus.ToString());

            // The popup's answer, not the native status, decides the result. A saved False later
            // suppresses the popup when draw-over is not required, and a null answer returns false
            // without saving anything.
            if (result != null)
            {
                await _appSettingsService.SaveGlobalSetting("EnableDrawOverAlerts", result.Value.ToString());
                return result.Value;
            }

            return false;
        }

        private async Task<bool> HandleLocationPermission()
        {
            // Both statuses are awaited separately, so the always check runs even when when-in-use
            // is denied.
            var locationPermissionAllowed = await IsPermissionGranted<Permissions.LocationWhenInUse>();
            var locationPermissionAlwaysAllowed = await IsPermissionGranted<Permissions.LocationAlways>();

            if (locationPermissionAllowed && locationPermissionAlwaysAllowed)
            {
                return true;
            }

            await App.MainNavigationContainer.Navigation.TryPopPopupAsync();
            
            var locationPermissionPage = new LocationPermissionPage();

            await App.MainNavigationContainer.Navigation.PushPopupAsync(locationPermissionPage, false);

            try
            {
                // The popup's answer is returned as is, with no fresh status check, and the popup
                // is closed only on this path. On cancellation this method leaves closing the
                // popup to the page.
                var isAlwaysAllowed = await locationPermissionPage.GetResult();
                await App.MainNavigationContainer.Navigation.TryPopPopupAsync();
                return isAlwaysAllowed;
                
            }
            catch (TaskCanceledException)
            {
                //User closed the modal without selecting an option
                return false;
            }
        }
    }
}
