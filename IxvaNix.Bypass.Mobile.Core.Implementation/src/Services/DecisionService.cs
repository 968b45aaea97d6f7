/*
 * Wraps repository calls for posting vehicle geolocation and looking up decisions, returning null
 * without calling the repository when the device reports no network connection. Decision lookups
 * prefer the VIN whenever one is given, and otherwise use plate and state, passing the site
 * identifier either way.
 */
using System.Threading;
using System.Threading.Tasks;
using Plugin.Connectivity;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    /// <summary>
    /// Service for retreiving and posting decision data.
    /// </summary>
    public class DecisionService : IDecisionService
    {
        /// <summary>
        /// Set only by the constructor; every method hands its data access to this repository.
        /// </summary>
        private IDecisionRepository _decisionRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="DecisionService"/> class.
        /// </summary>
        /// <param name="decisionRepository">Repsitory used to perform data access.</param>
        public DecisionService(IDecisionRepository decisionRepository)
        {
            _decisionRepository = decisionRepository;
        }

        /// <inheritdoc/>
        public async Task<GeolocationVehicle> PostGeolocation(GeolocationVehicle geolocationVehicle, CancellationToken cancellationToken = default)
        {
            // Callers must treat a null result as meaning offline, because no exception reports
            // the missing connection.
            if (!CrossConnectivity.Current.IsConnected)
            {
                return null;
            }

            return await _decisionRepository.PostGeolocation(geolocationVehicle, cancellationToken);
        }

        /// <inheritdoc/>
        public async Task<Decision> GetDecision(string plate, string state, string vin, string siteId)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                return null;
            }

            // A null or empty VIN falls through to the plate and state lookup. Any other VIN, even
            // whitespace only, is used and plate and state are ignored.
            if (!string.IsNullOrEmpty(vin))
            {
                return await _decisionRepository.GetDecision(vin, siteId);
            }

            // Otherwise, use plate and state
            return await _decisionRepository.GetDecision(plate, state, siteId);
        }

        /// <inheritdoc/>
        public async Task PostDecisionIcn(Decision decision)
        {
            // No connectivity check is made here, so the repository call runs whatever the
            // connection state.
            await _decisionRepository.PostDecisionIcn(decision);
        }
    }
}
