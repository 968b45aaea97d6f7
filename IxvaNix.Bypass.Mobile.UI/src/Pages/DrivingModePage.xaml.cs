using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Routing;
using Rg.Plugins.Popup.Services;
using System;
using System.CodeDom.Compiler;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class DrivingModePage : OrientationAwareBasePage
    {
        /// <summary>
        /// Tracks whether the exit popup is open so a second back press confirms the exit.
        /// </summary>
        bool _popupDisplayed = false;
        Frame _backArrow;
        const string _backArrowXamlName = "SoftwareBackarrow";

        public DrivingModePage ()
        {
            InitializeComponent ();
            HideToolbar = true;


            // The modal sends this when the driver cancels, so the next back press asks again
            // instead of leaving.
            MessagingCenter.Subscribe<PageModels.ExitDrivingModeModalPageModel>(this, "CANCEL_EXIT_DRIVING_MODE", (sender) =>
            {
                _popupDisplayed = false;
            });

            _backArrow = this.FindByName<Frame>(_backArrowXamlName);

            _backArrow.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // Mark the popup as shown so a later back press confirms the exit.
                    _popupDisplayed = true;
                    PopupNavigation.Instance.PushAsync(new ExitDrivingModeModal(), true);
                })
            });
        }

        ~DrivingModePage()
        {
            MessagingCenter.Unsubscribe<PageModels.ExitDrivingModeModalPageModel>(this, "CANCEL_EXIT_DRIVING_MODE");
        }

        protected override bool OnBackButtonPressed()
        {
            if(!_popupDisplayed)
            {
                _popupDisplayed = true;
                PopupNavigation.Instance.PushAsync(new ExitDrivingModeModal(), true);
                return true;
            }
            else if(_popupDisplayed)
            {
                // Second press (a back press closes an open popup before it reaches this page):
                // leave driving mode through the router, as the popup's End Driving Mode does.
                _popupDisplayed = false;
                FreshIOC.Container.Resolve<IDrivingModeRouter>().ExitDrivingMode();
            }
            // Always true, so the system back action never runs on its own.
            return true;
        }
    }
}
