/*
 * Moves the app between the login-side pages and driving mode for telematics service provider
 * (TSP) integration. Entering driving mode goes through the IDrivingModeRouter, resolved from the
 * FreshMvvm container when this router is built. The error, login and TSP integration pages each
 * become the root of the "LoginNavigation" container.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Interfaces.TelematicsServiceProviders;
using IxvaNix.Bypass.Mobile.UI.Pages;
using IxvaNix.Bypass.Mobile.Core;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Routing;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using Serilog;

namespace IxvaNix.Bypass.Mobile.UI.Routing
{
    public class TelematicsIntegrationRouter : BaseRouter, ITelematicsIntegrationRouter
    {
        private IDrivingModeRouter _drivingModeRouter;

        /// <summary>
        /// Backed by the static App.IsLaunchedByTSP, so the value is shared app-wide. The setter
        /// raises a change notification only when the value differs.
        /// </summary>
        public bool IsAppLaunchedByTSP
        {
            get
            {
                return App.IsLaunchedByTSP;
            }
            set
            {
                if (IsAppLaunchedByTSP == value)
                {
                    return;
                }
                App.IsLaunchedByTSP = value;
                RaisePropertyChanged("IsAppLaunchedByTSP");
            }
        }

        public TelematicsIntegrationRouter()
        {
            _drivingModeRouter = FreshIOC.Container.Resolve<IDrivingModeRouter>();
        }

        public async Task NavigateToDrivingMode(Vehicle vehicle, ITSP currentTSP)
        {
            // On the main thread, any current driving mode is exited through AsyncHelper.RunSync
            // before the driving-mode interface is presented again.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                Log.Verbose("Before TryExitDrivingMode");
                AsyncHelper.RunSync(() => _drivingModeRouter.TryExitDrivingMode());

                Log.Verbose("Navigating to TSPIntegrationPage");
                await _drivingModeRouter.PresentDrivingModeInterface(vehicle, currentTSP);
            });
        }

        public async Task NavigateToErrorPage(TelematicsIntegrationErrorType error)
        {
            await this.ChangeRootNavigationAsync<TelematicsIntegrationErrorPageModel>("LoginNavigation", error);
        }

        public async Task NavigateToLoginPage()
        {
            await this.ChangeRootNavigationAsync<LoginPageModel>("LoginNavigation", null);
        }

        public async Task NavigateToTSPIntegrationPage()
        {
            var currentPageName = ((NavigationPage)App.MainNavigationContainer)?.CurrentPage?.GetType().Name;
            // Returns early when the main container already shows TSPIntegrationPage, so repeat
            // calls do not rebuild the root.
            if (!string.IsNullOrEmpty(currentPageName) && currentPageName == nameof(TSPIntegrationPage))
            {
                return;
            }
            await this.ChangeRootNavigationAsync<TSPIntegrationPageModel>("LoginNavigation", null);
        }
    }
}
