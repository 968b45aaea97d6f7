/*
 * Checks whether the app has always-on location access and, if the caller allows it, asks the user
 * for it once.
 */
using System;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public class PermissionsService : IPermissionsService
    {
        public async Task<bool> IsLocationAllowed(bool requestPermission = false)
        {
            var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<LocationAlways>();

            if (status == PermissionStatus.Granted)
                return true;

            // If requestPermission is false this returns false with no prompt. Otherwise the
            // result is true only when the prompt grants access.
            return requestPermission &&
                await Xamarin.Essentials.Permissions.RequestAsync<LocationAlways>() == PermissionStatus.Granted;
        }
    }
}
