/*
 * Shows a page bound to the page model it is given, with the navigation bar and back button
 * hidden.
 */
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EulaAcceptancePage : BasePage
    {
        public EulaAcceptancePage(EulaAcceptancePageModel model)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            BindingContext = model;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so the page stays open.
            return true;
        }
    }
}
