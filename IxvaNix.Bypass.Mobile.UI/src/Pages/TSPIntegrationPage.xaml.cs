/*
 * Shows a page without a navigation bar or back button whose title, tapped five times, reveals the
 * current telematics provider and VIN.
 */
using System;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TSPIntegrationPage : BasePage
    {
        /// <summary>
        /// Static, so taps on different instances of this page count toward the same total.
        /// </summary>
        static int count;
        public TSPIntegrationPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            InitializeComponent();
        }

        private async void ErrorScreenTitle_OnTapped(object sender, EventArgs e)
        {
            count++;
            if (count == 5)
            {
                ITSPIntegrationService service = FreshIOC.Container.Resolve<ITSPIntegrationService>();
                await DisplayAlert("Debug Info", $"TSP: {service.CurrentTSP?.TelematicsProvider}. " +
                                                 $"VIN: {service.CurrentTSP?.VIN}", "OK");
                // Reset after the alert closes, so each reveal needs five new taps.
                count = 0;
            }
        }
    }
}
