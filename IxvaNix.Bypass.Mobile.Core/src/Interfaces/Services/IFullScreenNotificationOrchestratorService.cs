/*
 * For a notification source and full-screen state, reports whether this app is foregrounded for
 * decisions or a provider app is returned to the foreground, and records whether alerts are
 * active.
 */
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IFullScreenNotificationOrchestratorService
    {
        Task<bool> ForeGroundAppForDecisions(NotificationSource source, bool isInFullScreen);

        Task<bool> ReturnTspAppToForeGround(NotificationSource source, bool isInFullScreen);

        void UpdateAlertsActiveState(bool alertsActive);
    }
}
