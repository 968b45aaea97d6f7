/*
 * A navigation contract with two entry points: routing driven by an app-link Uri, or going to the
 * loading page.
 */
using System;

namespace IxvaNix.Bypass.Mobile.Core.Routing
{
    public interface IGeotabRouter
    {
        void NavigateForAppLink(Uri uri);

        void NavigateForLoadingPage();
    }
}
