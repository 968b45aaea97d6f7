using IxvaNix.Bypass.Mobile.Core.Models;
using System.Threading;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    /// <summary>
    /// Gets bypass decisions, either from position updates or by asking directly.
    /// </summary>
    public interface IDecisionRepository
    {
        /// <summary>
        /// Posts the supplied Vehicle geolocation for the Webservice to 
        /// perform a bypass calculation and return a decision to take the
        /// next action (for ex. a GREEN decision should trigger a Bypass Alert)
        /// </summary>
        /// <param name="geolocationVehicle">Current GeoLocation to determine decision.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        Task<GeolocationVehicle> PostGeolocation(GeolocationVehicle geolocationVehicle, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Manually trigger siteDecision calc if the ixvanix system believes there is weak network connectivity
        /// </summary>
        Task<Decision> GetDecision(string plate, string state, string siteId);

        /// <summary>
        /// Overload that finds the vehicle by VIN instead of by plate and state.
        /// </summary>
        Task<Decision> GetDecision(string vin, string siteId);

        /// <summary>
        /// Sends back a decision that was received.
        /// </summary>
        Task PostDecisionIcn(Decision decision);

    }
}
