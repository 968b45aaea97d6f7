/*
 * Wraps the native notification permission service, resolved from the FreshIOC container, as a
 * Xamarin.Essentials permission. The status comes straight from the native service. A request is
 * forwarded only when the status is not already Granted, and its result is returned unchanged.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Permissions
{
    public class NotificationsPermission : BasePermission
    {
        INotificationPermission nativeNotificationsPermissionService { get; }

        public NotificationsPermission()
        {
            nativeNotificationsPermissionService = FreshMvvm.FreshIOC.Container.Resolve<INotificationPermission>();
        }
        public override async Task<PermissionStatus> CheckStatusAsync()
        {
            return await nativeNotificationsPermissionService.CheckStatusAsync();
        }

        /// <summary>
        /// Left empty, so no declaration check runs before a request.
        /// </summary>
        public override void EnsureDeclared()
        {
        }

        public override async Task<PermissionStatus> RequestAsync()
        {
            if (await CheckStatusAsync() == PermissionStatus.Granted)
                return PermissionStatus.Granted;

            return await nativeNotificationsPermissionService.RequestAsync();
        }

        public override bool ShouldShowRationale()
        {
            return false;
        }
    }
}
