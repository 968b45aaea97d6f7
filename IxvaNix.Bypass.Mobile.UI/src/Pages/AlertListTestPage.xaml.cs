/*
 * Code-behind that forwards each tapped list item to the bound page model's ShowAlertCommand.
 */
using IxvaNix.Bypass.Mobile.UI.PageModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class AlertListTestPage : BasePage
    {
        public AlertListTestPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
        }

        private void OnListItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A BindingContext of any other type gives null here, so the tap is ignored.
            var pageModel = (BindingContext as AlertListTestPageModel);
            pageModel?.ShowAlertCommand.Execute(e.Item);
        }
    }
}
