/*
 * Declares POST_NOTIFICATIONS as the only runtime permission that the Xamarin.Essentials
 * permission check and request use for INotificationPermission, and exposes it through the
 * DependencyService.
 */
using Android;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(IxvaNix.Bypass.Mobile.Droid.Dependencies.NotificationPermission))]
namespace IxvaNix.Bypass.Mobile.Droid.Dependencies
{
    public class NotificationPermission : Xamarin.Essentials.Permissions.BasePlatformPermission, INotificationPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions { get; } = new[]
        {
            (Manifest.Permission.PostNotifications, true)
        };
    }
}
