/*
 * Contract for replacing the app's root page under a navigation name.
 */
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.Core.Routing
{
    public interface IBaseRouter
    {
        void ChangeRootNavigation(Page page, string navigationPageName);
    }
}
