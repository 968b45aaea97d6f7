using System.Threading.Tasks;
using Plugin.DeviceInfo;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    /// <summary>
    /// Picks the store page by platform and opens it without making the caller wait for the launch.
    /// </summary>
    public class DeviceService : IDeviceService
    {
        /// <summary>
        /// Opens the store corresponding to the current platform to the app in question
        /// </summary>
        /// <returns></returns>
        public Task OpenAppStore()
        {
            var url = string.Empty;
            if (CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.iOS)
            {
                // Apple's app ID
                const string AppId = "YOUR_APPLE_APP_ID";
                url = $"itms-apps://itunes.apple.com/app/id{AppId}";
            }
            else if (CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.Android)
            {
                url = "https://play.google.com/store/apps/details?id=YOUR_ANDROID_PACKAGE_ID";
            }

            // On any platform other than iOS or Android the URL stays empty and nothing is opened.
            if (!string.IsNullOrWhiteSpace(url))
            {
                // Need this so the page doesn't block on open url
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await OpenBrowseUrl(url);
                });
            }

            // Returns at once; the store page opens later on the main thread.
            return Task.FromResult(0);
        }

        public Task OpenBrowseUrl(string url)
        {
            // The launch task is not awaited, so this returns before the URL opens and any failure
            // is not seen here.
            Launcher.TryOpenAsync(new System.Uri(url));
            return Task.FromResult(0);
        }
    }
}
