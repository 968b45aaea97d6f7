/*
 * Contract for the singleton that signs in, resolves a vehicle by name and routes into driving
 * mode or an error page.
 */
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers.Interfaces
{
    public interface ITelematicsIntegrationManager
    {
        bool IsAuthenticated { get; set; }
        string VehicleName { get; set; }

        Vehicle Vehicle { get; set; }
        TelematicsProvider Provider { get; set; }

        Task Init();
    }
}
