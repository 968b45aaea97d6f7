/*
 * Native calls the shared code relies on: launching other apps by package id, reading a VIN
 * through a telematics provider configuration, moving this app to the foreground or background,
 * opening raw URLs, checking and requesting draw-over-apps permission, and broadcasting events.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;
using static Xamarin.Essentials.Permissions;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    public interface INativeInteractionService
    {
        void LaunchThirdPartyApp(string packageId);
        string GetVinFromThirdPartyApp(TelematicProviderConfiguration config);
        bool ForeGroundIxvaNix();
        void BackgroundIxvaNix();
        Task LaunchRawUrl(string url);
        Task<bool> CheckForDrawOverAppPermission();
        Task<bool> RequestDrawOverAppPermission();
        void SendPendingIntent(object oIntent);
        /// <summary>
        /// T must be a Xamarin.Essentials permission type with a parameterless constructor.
        /// </summary>
        Task<bool> IsPermissionPermanentlyBlocked<T>() where T : BasePermission, new();
        string GetAppLabel(string packageName);

        /// <summary>
        /// When intentAction is omitted, every caller broadcasts under the same default action
        /// string.
        /// </summary>
        void BroadcastEvent(IBroadcastEvent evt, string intentAction = "com.ixvanix.motion.Event");
    }
}
