/*
 * Router for the telematics integration flow: to driving mode, an error page, login or provider
 * integration, plus whether a provider launched the app.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.TelematicsServiceProviders;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Routing
{
    public interface ITelematicsIntegrationRouter : IBaseRouter
    {
        Task NavigateToDrivingMode(Vehicle vehicle, ITSP currentTSP);
        Task NavigateToErrorPage(TelematicsIntegrationErrorType error);
        Task NavigateToLoginPage();
        Task NavigateToTSPIntegrationPage();
        bool IsAppLaunchedByTSP { get; set; }
    }
}
