/*
 * Code-behind for the vehicle association page; it loads the XAML layout and turns on the
 * navigation back button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using IxvaNix.Bypass.Mobile.UI.PageModels;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class AssociateVehiclePage : BasePage
    {
        public AssociateVehiclePage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The direct cast throws if BindingContext is not an AssociateVehiclePageModel.
            AssociateVehiclePageModel viewModel = (AssociateVehiclePageModel)BindingContext;
        }
    }
}
