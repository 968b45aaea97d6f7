/*
 * Vehicle selection page that forwards list selection and search text changes to its page model's
 * commands.
 */
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class SelectVehiclePage : CenteredContentBasePage
    {
        public override bool UseSafeArea => true;

        public SelectVehiclePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);

        }
        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The binding context must be a SelectVehiclePageModel here; with any other context vm
            // is null and the Execute call throws.
            var vm = BindingContext as SelectVehiclePageModel;
            vm.SelectedVehicleCommand.Execute(e.SelectedItem);
        }

        private void MySearchBarOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            var vm = BindingContext as SelectVehiclePageModel;
            // Runs a search on every text change; while no matching page model is bound, nothing
            // happens.
            vm?.SearchCommandExecute();
        }


    }
}
