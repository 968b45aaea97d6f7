/*
 * Decision calls: post a vehicle geolocation and get it back with a decision, fetch a decision for
 * a site by plate, state or VIN, and post a decision through PostDecisionIcn.
 */
using IxvaNix.Bypass.Mobile.Core.Models;
using System.Threading;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IDecisionService
    {
		Task<GeolocationVehicle> PostGeolocation(GeolocationVehicle geolocationVehicle, CancellationToken cancellationToken = default(CancellationToken));
        Task<Decision> GetDecision(string plate, string state, string vin, string siteId);
        Task PostDecisionIcn(Decision decision);
    }
}
