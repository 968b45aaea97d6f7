/*
 * Test variant of the alert page whose navigation bar is shown at first and toggles on each tap of
 * the page content.
 */
using System;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public class AlertTestPage : AlertPage
    {
        private bool _navBarVisible = true;

        public AlertTestPage()
        {
            SetNavigationBar();
            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += HandleTapped;
            // Content must already be set here, by the AlertPage constructor, which runs before
            // this body.
            Content.GestureRecognizers.Add(tapRecognizer);
        }

        private void HandleTapped(object sender, EventArgs e)
        {
            _navBarVisible = !_navBarVisible;
            SetNavigationBar();
        }

        void SetNavigationBar()
        {
            NavigationPage.SetHasNavigationBar(this, _navBarVisible);
        }
    }
}
