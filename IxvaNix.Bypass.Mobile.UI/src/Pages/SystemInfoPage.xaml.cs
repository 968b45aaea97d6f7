/*
 * System information screen that shows the navigation bar and hides the base page toolbar via
 * HideToolbar.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class SystemInfoPage : CenteredContentBasePage
    {
        public override bool UseSafeArea => true;

        public SystemInfoPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            HideToolbar = true;
        }
    }
}
