/*
 * Test variant of the weigh station page that lets a tester force the page model into any of six
 * weigh station statuses, and hide or show the navigation bar by tapping the content. On Android
 * the six statuses appear as secondary toolbar menu items. On iOS a single toolbar button runs
 * IosMoreOptionsCommand, and DisplayMoreOptions offers the same six choices in an action sheet.
 * Both paths call SetCurrentWeighStationStatus on the page's binding context, which must be a
 * WeighStationTestPageModel.
 */
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using System;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public class WeighStationTestPage : WeighStationPage
    {
        /// <summary>
        /// True while the navigation bar is shown; it flips on each tap and takes effect through
        /// SetNavigationBar.
        /// </summary>
        private bool _navBarVisible;

        public WeighStationTestPage()
        {
            // Starts with the bar visible and applies it at once so that the page state matches
            // the field.
            _navBarVisible = true;
            SetNavigationBar();
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += HandleTapped;
            // Relies on Content having been set before this constructor body runs.
            Content.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void HandleTapped(object sender, EventArgs e)
        {
            _navBarVisible = !_navBarVisible;
            SetNavigationBar();
        }

        private void SetNavigationBar()
        {
            NavigationPage.SetHasNavigationBar(this, _navBarVisible);
        }
        protected override void CreateToolbar(BasePageModel vm)
        {
            // The vm argument is not used; the binding context is cast directly, so a binding
            // context of any other type throws InvalidCastException here.
            var wstVM = (WeighStationTestPageModel)BindingContext;

            if (Device.RuntimePlatform == Device.Android)
            {
                // Each secondary item appears in Android's overflow menu and switches the model to
                // one status; the six items below differ only in status and label.
                var approachingStationScreenMenuButton = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = new Command(x =>
                    {
                        wstVM.SetCurrentWeighStationStatus(WeighStationStatus.ApproachingStation);
                    }),
                    Text = "Approaching Station Screen"
                };
                var BypassScreenMenuButton = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = new Command(x =>
                    {
                        wstVM.SetCurrentWeighStationStatus(WeighStationStatus.Bypass);
                    }),
                    Text = "Bypass Screen"
                };
                var PullinScreenMenuButton = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = new Command(x =>
                    {
                        wstVM.SetCurrentWeighStationStatus(WeighStationStatus.Pullin);
                    }),
                    Text = "Pullin Screen"
                };
                var FollowSignsScreenMenuButton = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = new Command(x =>
                    {
                        wstVM.SetCurrentWeighStationStatus(WeighStationStatus.FollowSigns);
                    }),
                    Text = "Follow Signs Screen"
                };
                var FollowTransponderScreenMenuButton = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = new Command(x =>
                    {
                        wstVM.SetCurrentWeighStationStatus(WeighStationStatus.FollowTransponder);
                    }),
                    Text = "Follow Transponder Screen"
                };
                var NoDecisionScreenMenuButton = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = new Command(x =>
                    {
                        wstVM.SetCurrentWeighStationStatus(WeighStationStatus.NoDecision);
                    }),
                    Text = "No Decision Screen"
                };

                // The order of these calls sets the order of the items in the menu.
                ToolbarItems.Add(approachingStationScreenMenuButton);
                ToolbarItems.Add(BypassScreenMenuButton);
                ToolbarItems.Add(PullinScreenMenuButton);
                ToolbarItems.Add(FollowSignsScreenMenuButton);
                ToolbarItems.Add(FollowTransponderScreenMenuButton);
                ToolbarItems.Add(NoDecisionScreenMenuButton);
            }
            else //iOS
            {
                // A single icon button; choosing the status is left to IosMoreOptionsCommand.
                var moreOptionsButton = new ToolbarItem
                {
                    IconImageSource = "ic_more_vert.png",
                    AutomationId = "More options",
                    Command = IosMoreOptionsCommand
                };

                ToolbarItems.Add(moreOptionsButton);
            }
        }
        protected override async void DisplayMoreOptions(object obj)
        {
            var vm = (WeighStationTestPageModel)BindingContext;

            // The labels passed here must match the case strings below exactly; DisplayActionSheet
            // returns the chosen label, or the cancel text when the sheet is cancelled.
            var option = await DisplayActionSheet("More options", "Cancel", null, "Approaching Station Screen", "Bypass Screen", "Pullin Screen", "Follow Signs Screen", "Follow Transponder Screen", "No Decision Screen");

            // Cancel, or any result not listed, matches no case and leaves the status unchanged.
            switch (option)
            {
                case "Approaching Station Screen":
                    vm.SetCurrentWeighStationStatus(WeighStationStatus.ApproachingStation);
                    break;
                case "Bypass Screen":
                    vm.SetCurrentWeighStationStatus(WeighStationStatus.Bypass);
                    break;
                case "Pullin Screen":
                    vm.SetCurrentWeighStationStatus(WeighStationStatus.Pullin);
                    break;
                case "Follow Signs Screen":
                    vm.SetCurrentWeighStationStatus(WeighStationStatus.FollowSigns);
                    break;
                case "Follow Transponder Screen":
                    vm.SetCurrentWeighStationStatus(WeighStationStatus.FollowTransponder);
                    break;
                case "No Decision Screen":
                    vm.SetCurrentWeighStationStatus(WeighStationStatus.NoDecision);
                    break;
            }
        }
    }
}
