/*
 * Alert settings page with a hidden diagnostic: every fifth tap of its gesture recognizer shows
 * the bound page model's alert settings count and flags in an alert box.
 */
using System;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class AlertSettingsPage : CenteredContentBasePage
    {
        public override bool UseSafeArea => true;

        public AlertSettingsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            HideToolbar = true;
        }

        /// <summary>
        /// Static, so taps are counted across every instance of this page and survive leaving and
        /// reopening it.
        /// </summary>
        static int count;
        async void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            count++;
            // Taps one to four just return; the fifth resets the counter to zero and falls through
            // to the dialog.
            if (count == 5)
            {
                count = 0;
            }
            else
            {
                return;
            }

            var vm = (AlertSettingsPageModel)BindingContext;
            // A null AlertTypeSettings is reported as a count of 0.
            var settingsCount = vm.AlertTypeSettings?.Count ?? 0;
            var message = "";
            message += $"Alert Type Settings Count: {settingsCount}\n";
            message += $"FeatureEnabled: {vm.FeatureEnabled}\n";
            message += $"CanUserDisable: {vm.CanUserDisable}\n";
            message += $"DisplayToggle: {vm.DisplayToggle}\n";
            message += $"ShowMsgForAdminSettings: {vm.ShowMsgForAdminSettings}\n";
            await DisplayAlert("Manage Alerts", message, "OK");
        }
    }
}
