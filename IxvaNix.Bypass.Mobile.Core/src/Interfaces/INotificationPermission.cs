/*
 * Checks and requests notification permission, returning a Xamarin.Essentials PermissionStatus.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces
{
    public interface INotificationPermission
    {
        Task<PermissionStatus> CheckStatusAsync();

        Task<PermissionStatus> RequestAsync();
    }
}
