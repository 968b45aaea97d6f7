/*
 * Looks up one vehicle by name from a fixed HTTP data service and turns the JSON reply into a
 * Vehicle. The request goes through SendHttpRequest from BaseRepository, which is built from the
 * client factory and authentication service passed to the constructor.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class TelematicsRepository : BaseRepository, ITelematicsRepository
    {
        public TelematicsRepository(
            IHttpClientFactoryService clientFactory, IAuthenticationService authenticationService) 
            : base(clientFactory, authenticationService)
        {

        }

        /// <summary>
        /// Get Vehicle Identification Number (VIN).
        /// </summary>
        /// <returns>Vehicle object</returns>
        /// <param name="vehicleName">Name of vehicle to query</param>
        public async Task<Vehicle> GetVin(string vehicleName)
        {
            // The name goes into the path as given, so "truck7" becomes omni/vehicle/truck7.
            var endpoint = $"omni/vehicle/{vehicleName}";
            var url = $"https://data-api-svc.example/{endpoint}";

            var httpResponse = await SendHttpRequest(url);

            // Any non-success status returns null instead of throwing, so callers must check for
            // null.
            if (!httpResponse.IsSuccessStatusCode)
            {
                return null;
            }

            var responseContent = await httpResponse.Content.ReadAsStringAsync();
            // A JSON body of null also deserializes to a null Vehicle.
            return JsonConvert.DeserializeObject<Vehicle>(responseContent);
        }
    }
}
