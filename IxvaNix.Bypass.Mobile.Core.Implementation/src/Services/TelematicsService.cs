/*
 * Thin service layer that passes the vehicle-name-to-VIN lookup straight through to the telematics
 * repository.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class TelematicsService : ITelematicsService
    {
        private ITelematicsRepository _telematicsRepository;

        public TelematicsService(ITelematicsRepository telematicsRepository)
        {
            _telematicsRepository = telematicsRepository;
        }

        /// <summary>
        /// Returns the repository's Vehicle unchanged, or null. The caller reads only Vin and
        /// LicensePlate from it.
        /// </summary>
        public async Task<Vehicle> GetVin(string vehicleName)
        {
            return await _telematicsRepository.GetVin(vehicleName);
        }
    }
}
