/*
 * Router for driving mode: presents and dismisses the site-journey and alert screens, exposes the
 * current alert, and leaves driving mode.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.TelematicsServiceProviders;
using IxvaNix.Bypass.Mobile.Core.Models;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Routing
{
    public interface IDrivingModeRouter : IBaseRouter
    {
        Task PresentDrivingModeInterface(Vehicle currentVehicle, ITSP currentTSP);
        Task PresentSiteJourneyInterface(SiteSync site);
        Task PresentAlertInterface(Alert alert);
        Task DismissSiteJourneyInterface(SiteSync site);
        Task DismissAlertInterface(Alert alert);
        Task ExitDrivingMode(bool navigate = true);
        /// <summary>
        /// Like ExitDrivingMode but returns a bool; navigate defaults to true on both.
        /// </summary>
        Task<bool> TryExitDrivingMode(bool navigate = true);
        Task<bool> CheckIsInDrivingMode();
        IAlert CurrentAlert { get; }
    }
}
