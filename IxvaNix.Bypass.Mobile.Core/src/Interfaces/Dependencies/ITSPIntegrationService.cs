/*
 * Links the app to a telematics service provider: a provider is resolved from a launch URI or a
 * stored provider configuration, integrated, and then the app moves to driving mode or to an error
 * page for that provider. The service also keeps the current and previous provider, the vehicle
 * name and whether a provider app launched this app, and can unassign the vehicle or sign out.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.TelematicsServiceProviders;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Models.VinPkce;
using System;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Essentials;
using static System.String;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    public interface ITSPIntegrationService
    {
        ITSP PreviousTSP { get; }
        ITSP CurrentTSP { get; }
        Task<ITSP> GetTSPFromUri(Uri uri);
        Task<ITSP> GetTSPFromProviderConfiguration(TelematicProviderConfiguration config);
        Task<bool> IntegrateTSP(ITSP tsp);
        string VehicleName { get; set; }
        TelematicsProvider Provider { get; }
        bool IsAppLaunchedByTSP { get; set; }
        Task UnassignVehicle();
        Task Signout();
        Task NavigateToDrivingMode();
        Task NavigateToErrorPage(Exception exception, ITSP tsp);
    }
}
