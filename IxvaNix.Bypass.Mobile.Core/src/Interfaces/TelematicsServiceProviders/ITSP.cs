/*
 * Contract for a telematics provider integration: its identity, partner app package and
 * configuration, handlers for driving mode and a cleared alert queue, and a ReturnToTspBehavior
 * for each of those two moments.
 */
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.TelematicsServiceProviders
{
    public interface ITSP
    {
        string Name { get; }
        TelematicsProvider TelematicsProvider { get; }
        string VIN { get; }
        ReturnToTspBehavior ReturnToTSPOnAlertQueueCleared { get; }
        ReturnToTspBehavior ReturnToTSPOnDriveMode { get; }
        string PackageName { get; }
        TelematicProviderConfiguration Configuration { get; }
        Task Initialize();
        Task HandleOnDriveMode();
        Task HandleOnAlertQueueCleared();
    }
}
