/*
 * Contract for posting vehicle geolocation events, optionally with a decision result, and alerts
 * bounded by entry and exit trip points.
 */
using IxvaNix.Bypass.Mobile.Core.Models;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IReliableMessageService
    {
        Task PostGeolocation(GeolocationVehicle evt);
        Task PostGeolocation(GeolocationVehicle evt, DecisionResult result);
        Task PostAlertEvent(Alert alert, Vehicle vehicle, TripPoint entry, TripPoint exit);
    }
}
