/*
 * Landing page for telematics that rebuilds its toolbar each time it appears. On Android it adds
 * secondary menu entries bound to the page model's commands. On other platforms it shows a single
 * overflow icon whose command calls DisplayMoreOptions. Exceptions during the rebuild are logged
 * and not thrown.
 */
using System;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class TelematicsLandingPage : BasePage
    {
        public TelematicsLandingPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            // The command must exist before CreateToolbar runs, because the non-Android branch
            // binds the overflow item to it.
            IosMoreOptionsCommand = new Command(DisplayMoreOptions);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // A context that is not a BasePageModel throws here. On Android a null context
                // throws when the commands are read. The catch logs both cases, and the toolbar is
                // left partly or fully empty.
                var vm = (BasePageModel)BindingContext;

                // Clearing first keeps items from piling up, since OnAppearing runs every time the
                // page comes back into view.
                ToolbarItems.Clear();

                CreateToolbar(vm);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error On Appearing");
            }
        }
        protected override void CreateToolbar(BasePageModel vm)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                var uploadVehicle = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = vm.UploadVehicleCommand,
                    Text = "Upload Image"
                };
                var lastDecision = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = vm.LastDecisionCommand,
                    Text = "Last Decision"
                };

                var showAbout = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = vm.ShowAboutCommand,
                    Text = "System Info"
                };

                var showSettings = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = vm.ShowSettingsCommand,
                    Text = "Settings"
                };
                var showAlertSettings = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = vm.ShowAlertSettingsCommand,
                    Text = "Alert Settings"
                };

                // Secondary items show in the overflow menu in the order they are added.
                ToolbarItems.Add(lastDecision);
                ToolbarItems.Add(showAbout);
                ToolbarItems.Add(showSettings);
                ToolbarItems.Add(showAlertSettings);
            }
            else
            {
                // The platform image loader resolves the icon file by name, and AutomationId gives
                // UI tests a stable handle on the item.
                var toolBarMore = new ToolbarItem
                {
                    IconImageSource = "ic_more_vert.png",
                    AutomationId = "More options",
                    Command = IosMoreOptionsCommand
                };

                ToolbarItems.Add(toolBarMore);
            }
        }
    }
}
