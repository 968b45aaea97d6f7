/*
 * Contract for driving-mode site tracking: start and stop driving mode, read the current site and
 * decision, and observe geofence exits.
 */
using IxvaNix.Bypass.Mobile.Core.Models;
using System;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface ISiteListenerService
    {
        SiteSync CurrentSite { get; }
        Task StartDrivingMode();
        Task StopDrivingMode();
        DecisionResult GetDecisionResult();
        event EventHandler GeofenceExit;
    }
}
