/*
 * Extension on INavigation that clears the global popup stack of Rg.Plugins.Popup; the navigation
 * instance it is called on is not used.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Serilog;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Extensions
{
    /// <summary>
    /// INavigation extensions, primarily cleaning up Popup navigation
    /// </summary>
    public static class NavigationExtensions
    {
        /// <summary>
        /// Try to pop all popups
        /// </summary>
        public static async Task<bool> TryPopPopupAsync(this INavigation sender, bool animate = true)
        {
            try
            {
                // An empty stack skips PopAllAsync and still reports true.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync(animate);
                }

                return true;
            }
            catch (Exception exception)
            {
                // Failures are logged through Serilog and reported as false instead of propagating
                // to the caller.
                Log.Error(exception, "Error popping popup stack");
                return false;
            }
        }
    }
}
