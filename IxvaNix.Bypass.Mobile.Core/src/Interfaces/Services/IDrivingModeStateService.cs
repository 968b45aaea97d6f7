/*
 * Driving mode state: turns the mode on or off, queues and dismisses site and safety alerts,
 * exposes the current alert with its site or safety model, and clears all alerts at once.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IDrivingModeStateService
    {
        Task SetDrivingMode(bool enabled);

        Task QueueSiteAlert(SiteSync site);
        Task QueueSafetyAlert(Alert alert);

        Task DismissSiteAlert(SiteSync site);

        Task DismissSafetyAlert(Alert alert);

        bool IsDrivingModeEnabled();

        IAlert CurrentAlert { get; }

        SiteAlertModel CurrentSiteModel { get; }

        SafetyAlertModel CurrentSafetyModel { get; }

        void ClearAllAlerts();
    }
}
