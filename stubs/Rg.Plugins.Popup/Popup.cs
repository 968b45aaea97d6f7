// Stands in for Rg.Plugins.Popup's Android entry points (Popup.Init, Popup.SendBackPressed).
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        // Nothing to hook up off-device: popups live in PopupNavigation.Instance.
        public static void Init(object context)
        {
        }

        // The top popup gets the back button; if it does not handle it, it is closed. With no
        // popup open the handler (the activity's own back) runs and false is returned.
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var page = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (page == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }

            if (!page.SendBackButtonPressed())
            {
                PopupNavigation.Instance.PopAsync();
            }

            return true;
        }
    }
}
