/*
 * Routes Geotab app links. NavigateForAppLink swaps the root to the loading page when the app is
 * on the login container or the Geotab error page, and NavigateForLoadingPage then validates the
 * VIN held by GeotabFeatureHelper, authenticates with its session id, and either opens the landing
 * page plus driving mode or shows an error page for the failure kind. Every route ends in
 * ChangeRootNavigation, which replaces App.MainNavigationContainer and switches the root to it by
 * name. QueueItem pairs a removal flag with an item.
 */
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Routing;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Routing
{
    public class QueueItem<T>
    {
        public bool IsRemoval { get; private set; }
        public T Item { get; private set; }

        public QueueItem(bool isRemoval, T item)
        {
            IsRemoval = isRemoval;
            Item = item;
        }
    }

    public class GeotabRouter : IGeotabRouter
    {
        private IVehicleService _vehicleService;
        private IDrivingModeRouter _drivingModeRouter;
        private IAuthenticationService _authService;

        /// <summary>
        /// Built fresh on each access from whatever page is currently MainPage, with its binding
        /// context as the page model, or null when that is not a FreshBasePageModel.
        /// </summary>
        public IPageModelCoreMethods CoreMethods => new PageModelCoreMethods(Application.Current.MainPage, Application.Current.MainPage.BindingContext as FreshBasePageModel);

        public object AsyncHelper_authService { get; private set; }

        public GeotabRouter(
            IVehicleService vehicleService,
            IDrivingModeRouter drivingModeRouter,
            IAuthenticationService authService)
        {
            _vehicleService = vehicleService;
            _drivingModeRouter = drivingModeRouter;
            _authService = authService;
        }

        public void NavigateForAppLink(Uri uri)
        {
            bool noneRootPage()
            {
                return Application.Current.MainPage == App.LoginNavigationContainer;
            }

            // A link arriving while the error screen is root retries through the loading page.
            bool isGeotabErrorPageRoot()
            {
                return (Application.Current.MainPage as FreshNavigationContainer)?.RootPage?.Title == GeotabErrorPageModel.TITLE;
            }

            // With the feature disabled every app link is ignored.
            if (!GeotabFeatureHelper.Enabled)
            {
                return;
            }

            // In any other root state the link causes no navigation here.
            if (noneRootPage() || isGeotabErrorPageRoot())
            {
                Page page = FreshPageModelResolver.ResolvePageModel<LoadingPageModel>();
                ChangeRootNavigation(page, "LoadingNavigation");
            }
        }

        public void NavigateForLoadingPage()
        {
            // Accepts 16 to 20 ASCII letters or digits: a 17-character VIN passes, while a
            // 15-character value, one containing a dash, or a null VIN routes to InvalidVin.
            var regex = new Regex("^[a-zA-Z0-9]{16,20}$");
            if(GeotabFeatureHelper.VehicleIdentificationNumber != null && regex.IsMatch(GeotabFeatureHelper.VehicleIdentificationNumber))
            {
                // Runs Geotab authentication synchronously with the stored session id.
                var authenticationResult = AsyncHelper.RunSync(() => _authService.AuthenticateWithGeotab(GeotabFeatureHelper.SessionId));

                // Offline devices continue without authentication; an online authentication
                // failure is reported as an invalid session id.
                if (authenticationResult.IsAuthenticated || !Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    if (authenticationResult.IsAuthenticated)
                    {

                        // A null lookup result and a null device type both mean the vehicle is
                        // treated as unregistered.
                        DeviceType? deviceType =  AsyncHelper.RunSync(() => _vehicleService.GetDeviceType(GeotabFeatureHelper.VehicleIdentificationNumber))?.DeviceType;

                        if (deviceType == null)
                        {
                            NavigateToError(GeotabErrorType.UnregisteredVehicle);
                            return;
                        }

                        AssignVehicleAndNavigateToDrivingMode(deviceType.Value);
                    }
                    else 
                    {
                        // Offline, no device type is looked up, so NotCoreVehicle is used.
                        AssignVehicleAndNavigateToDrivingMode(DeviceType.NotCoreVehicle);
                    }
                }
                else
                {
                    NavigateToError(GeotabErrorType.InvalidSessionId);
                }
            }
            else
            {
                NavigateToError(GeotabErrorType.InvalidVin);
            }
        }

        private void AssignVehicleAndNavigateToDrivingMode(DeviceType deviceType)
        {
            var vehicle = new Vehicle { Vin = GeotabFeatureHelper.VehicleIdentificationNumber, DeviceType = deviceType };
            // Assignment is not awaited, so navigation proceeds even if it is slow or fails.
            AsyncHelper.FireAndForget(() => _vehicleService.Assign(vehicle));

            Page page = FreshPageModelResolver.ResolvePageModel<LandingPageModel>(vehicle);
            ChangeRootNavigation(page, "MainNavigation");

            // Queued on the main thread so driving mode is presented after the new root has been
            // switched in.
            Device.BeginInvokeOnMainThread(() => _drivingModeRouter.PresentDrivingModeInterface(vehicle, null));
        }

        private void NavigateToError(GeotabErrorType errorType)
        {
            Page page = FreshPageModelResolver.ResolvePageModel<GeotabErrorPageModel>(errorType);
            ChangeRootNavigation(page, "MainNavigation");
        }

        private void ChangeRootNavigation(Page page, string navigationPageName)
        {
            // The container is created under navigationPageName and SwitchOutRootNavigation then
            // finds it by that same name, so both steps must use the same string.
            App.MainNavigationContainer = new FreshNavigationContainer(page, navigationPageName);
            ((NavigationPage)App.MainNavigationContainer).BarBackgroundColor = Color.FromHex("#1F252C");
            ((NavigationPage)App.MainNavigationContainer).BarTextColor = Color.White;
            CoreMethods.SwitchOutRootNavigation(navigationPageName);
        }
    }
}
