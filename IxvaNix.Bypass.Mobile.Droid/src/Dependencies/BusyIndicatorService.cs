/*
 * Shows and dismisses a modal progress overlay on whichever Android activity is current, on behalf
 * of shared code that only knows the busy-indicator interface. Both calls queue their work on the
 * UI thread and return right away.
 */
using Android.Content;
using AndroidHUD;
using Plugin.CurrentActivity;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using Serilog;
using FormsDevice = Xamarin.Forms.Device;

[assembly: Xamarin.Forms.Dependency(typeof(IxvaNix.Bypass.Mobile.Droid.Dependencies.BusyIndicatorService))]
namespace IxvaNix.Bypass.Mobile.Droid.Dependencies
{
    public class BusyIndicatorService : IBusyIndicatorService
    {
        public void Hide()
        {
            FormsDevice.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // A failure here is logged as a warning and is never rethrown, because the
                    // caller has already returned.
                    AndHUD.Shared.Dismiss(CrossCurrentActivity.Current.Activity as Context);
                }
                catch (System.Exception ex)
                {
                    Log.Warning(ex, "Failed to dismiss busy indicator");
                }
            });
        }

        /// <summary>
        /// A null message is passed to the overlay unchanged.
        /// </summary>
        public void Show(string message = null)
        {
            FormsDevice.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    AndHUD.Shared.Show(CrossCurrentActivity.Current.Activity as Context, message);
                }
                catch (System.Exception ex)
                {
                    Log.Warning(ex, "Failed to show busy indicator");
                }
            });
        }
    }
}
