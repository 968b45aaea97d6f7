/*
 * Contract that receives trip location updates for telemetry until Stop is called.
 */
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface ITelemetryService
    {
        void OnLocationUpdated(CurrentTrip trip);
        void Stop();
    }
}
