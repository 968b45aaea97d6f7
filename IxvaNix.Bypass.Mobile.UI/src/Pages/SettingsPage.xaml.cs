/*
 * Settings screen with the navigation bar shown and the page toolbar hidden through the base
 * page's HideToolbar flag.
 */
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class SettingsPage : CenteredContentBasePage
    {
        public override bool UseSafeArea => true;

        public SettingsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            HideToolbar = true;
        }
    }
}
