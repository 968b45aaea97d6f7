using System;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Models;
using Microsoft.AppCenter.Analytics;
using Serilog;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    /// <summary>
    /// Select vehicle page model: the chosen vehicle.
    /// </summary>
    public partial class SelectVehiclePageModel
    {
        /// <summary>
        /// Assigns the tapped vehicle, fetches its account's alert settings and makes the landing
        /// page the root of the main navigation.
        /// </summary>
        private async void OnSelectedVehicle(Vehicle vehicle)
        {
            if (vehicle == null)
                return;

            try
            {
                await _vehicleService.Assign(vehicle);
                await _alertSettingService.Refresh(vehicle.AccountNumber);
            }
            catch (Exception e)
            {
                Log.Error(e, "Could not assign the selected vehicle");
                return;
            }

            Analytics.TrackEvent("Vehicle Selected");
            App.MainNavigationContainer = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<LandingPageModel>(), "MainNavigation");
            App.MainNavigationContainer.BarBackgroundColor = Color.FromHex("#1E252D");
            App.MainNavigationContainer.BarTextColor = Color.White;
            CoreMethods.SwitchOutRootNavigation("MainNavigation");
        }
    }
}
