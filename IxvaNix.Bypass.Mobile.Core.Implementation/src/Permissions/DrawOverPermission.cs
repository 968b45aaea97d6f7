/*
 * Maps the native draw-over-other-apps check and request onto the Xamarin.Essentials permission
 * model, using a service resolved from the FreshIOC container at construction. A request is made
 * only when the permission is not already granted, and the status is then checked again to report
 * the outcome.
 */
using System.Threading.Tasks;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Permissions
{
    public class DrawOverPermission : BasePermission
    {
        INativeInteractionService nativeInteractionService { get; }

        public DrawOverPermission()
        {
            nativeInteractionService = FreshMvvm.FreshIOC.Container.Resolve<INativeInteractionService>();
        }

        public override async Task<PermissionStatus> CheckStatusAsync()
        {
            // A negative check reports Unknown, not Denied.
            if (await nativeInteractionService.CheckForDrawOverAppPermission())
                return PermissionStatus.Granted;
            else
                return PermissionStatus.Unknown;
        }

        public override void EnsureDeclared()
        {
        }

        public override async Task<PermissionStatus> RequestAsync()
        {
            if (await CheckStatusAsync() == PermissionStatus.Granted)
                return PermissionStatus.Granted;
            // The request's own result is ignored, and the status is read again afterwards.
            await nativeInteractionService.RequestDrawOverAppPermission();
            return await CheckStatusAsync();
        }

        public override bool ShouldShowRationale()
        {
            return false;
        }
    }
}
