/*
 * Lays out a landing page whose action buttons stack horizontally in landscape and vertically
 * otherwise, and which offers the binding-context page model's commands through the toolbar. On
 * Android the commands are menu items bound directly to the model; on other platforms one toolbar
 * icon opens an action sheet whose chosen label is mapped back to a command. Rotation tracking is
 * tied to visibility: OnAppearing subscribes to the display-change event and re-applies the
 * layout, and OnDisappearing or the finalizer unsubscribes.
 */
using IxvaNix.Bypass.Mobile.UI.PageModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    using Xamarin.Essentials;

    public partial class LandingPage : BasePage
    {
        public override bool UseSafeArea => true;

        /// <summary>
        /// Sets the initial button layout; the page follows rotations to the static display-change
        /// event while it is shown.
        /// </summary>
        public LandingPage()
        {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            // DisplayMoreOptions is wrapped here so the single toolbar icon created by
            // CreateToolbar on non-Android platforms has a command to run.
            this.IosMoreOptionsCommand = new Command(DisplayMoreOptions);

            // initial layout
            SetButtonLayoutOrientation();
        }

        /// <summary>
        /// Only an exact Landscape reading gives a horizontal row; portrait and any other reported
        /// orientation fall through to a vertical stack.
        /// </summary>
        private void SetButtonLayoutOrientation()
        {
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                ButtonLayout.Orientation = StackOrientation.Horizontal;
            }
            else
            {
                ButtonLayout.Orientation = StackOrientation.Vertical;
            }
        }

        ~LandingPage()
        {
            DeviceDisplay.MainDisplayInfoChanged -= OnOrientationChanged;
        }

        protected override void OnDisappearing()
        {
            DeviceDisplay.MainDisplayInfoChanged -= OnOrientationChanged;
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps one subscription when the page appears repeatedly;
            // removing a handler that was never added does nothing.
            DeviceDisplay.MainDisplayInfoChanged -= OnOrientationChanged;
            DeviceDisplay.MainDisplayInfoChanged += OnOrientationChanged;
            // Rotations that happened while the page was hidden were not tracked, so the layout is
            // re-read from the current display.
            SetButtonLayoutOrientation();
            try
            {
                // A BindingContext that is not a BasePageModel throws here; a null one casts to
                // null and fails later on Android when its commands are read. Either exception is
                // logged by the catch and the page still shows, with the toolbar possibly left
                // empty.
                BasePageModel vm = (BasePageModel)this.BindingContext;
                // Clearing first stops each appearance from appending a second set of items.
                this.ToolbarItems.Clear();
                CreateToolbar(vm);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Error On Appearing");
            }
        }

        protected override void CreateToolbar(BasePageModel vm)
        {
            // Any platform other than Android, not only iOS, takes the single-icon branch below.
            if (Device.RuntimePlatform == "Android")
            {
                //We are going to add all the buttons here manually
                ToolbarItem signOut = new ToolbarItem()
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = vm.SignOutCommand,
                    Text = "Log Out"
                };
                // Log Out is added before the other five items, so it is listed first in the
                // Android overflow menu.
                this.ToolbarItems.Add(signOut);

                ToolbarItem uploadVehicle = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = vm.UploadVehicleCommand,
                    Text = "Upload Image"
                };

                ToolbarItem lastDecision = new ToolbarItem() { Order = ToolbarItemOrder.Secondary, Command = vm.LastDecisionCommand, Text = "Last Decision" };

                ToolbarItem showAbout = new ToolbarItem() { Order = ToolbarItemOrder.Secondary, Command = vm.ShowAboutCommand, Text = "System Info" };

                ToolbarItem showSettings = new ToolbarItem()
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = vm.ShowSettingsCommand,
                    Text = "Settings"
                };

                ToolbarItem showAlertSettings = new ToolbarItem()
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = vm.ShowAlertSettingsCommand,
                    Text = "Alert Settings"
                };

                this.ToolbarItems.Add(uploadVehicle);
                this.ToolbarItems.Add(lastDecision);
                this.ToolbarItems.Add(showAbout);
                this.ToolbarItems.Add(showSettings);
                this.ToolbarItems.Add(showAlertSettings);
            }
            else
            {
                // iOS code
                var iosMoreOptionsButton = new ToolbarItem
                {
                    IconImageSource = "ic_more_vert.png",
                    AutomationId = "More options",          //We are doing this for UI Testing only!
                    Command = IosMoreOptionsCommand
                };

                this.ToolbarItems.Add(iosMoreOptionsButton);
            }
        }

        /// <summary>
        /// The model is read before the await, so the commands run on whatever BindingContext was
        /// set when the icon was tapped.
        /// </summary>
        protected override async void DisplayMoreOptions(object obj)
        {
            BasePageModel vm = (BasePageModel)this.BindingContext;

            var buttons = this.getButtonList();
            var result = await DisplayActionSheet("More options", "Cancel", null, buttons.ToArray());

            // Cancelling or dismissing the sheet yields a result that matches no case, so nothing
            // runs. Each case label must equal a string from getButtonList exactly, or that choice
            // silently does nothing.
            switch (result)
            {
                case "Log Out":
                    vm.SignOutCommand.Execute(obj);
                    break;
                case "Upload Vehicle Image":
                    vm.UploadVehicleCommand.Execute(obj);
                    break;
                case "Last Decision":
                    vm.LastDecisionCommand.Execute(obj);
                    break;
                case "System Info":
                    vm.ShowAboutCommand.Execute(obj);
                    break;
                case "Settings":
                    vm.ShowSettingsCommand.Execute(obj);
                    break;
                case "Alert Settings":
                    vm.ShowAlertSettingsCommand.Execute(obj);
                    break;
            }
        }

        /// <summary>
        /// Attached only while the page is visible; it re-applies the same rule used at
        /// construction and on appearing.
        /// </summary>
        void OnOrientationChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            Serilog.Log.Debug("Orientation changed to {Orientation}", DeviceDisplay.MainDisplayInfo.Orientation.ToString());
            SetButtonLayoutOrientation();
        }

        /// <summary>
        /// The order here sets the order shown in the action sheet; changing a label requires the
        /// same change in the switch in DisplayMoreOptions.
        /// </summary>
        private List<string> getButtonList()
        {
            List<string> listResult = new List<string>();
            listResult.Add("Log Out");
            listResult.Add("Upload Vehicle Image");
            listResult.Add("Last Decision");
            listResult.Add("System Info");
            listResult.Add("Settings");
            listResult.Add("Alert Settings");
            return listResult;
        }
    }
}
