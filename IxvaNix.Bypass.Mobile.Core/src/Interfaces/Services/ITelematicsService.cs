/*
 * A service-level contract with the same shape as the repository: it asynchronously turns a
 * vehicle name into a Vehicle.
 */
using IxvaNix.Bypass.Mobile.Core.Models;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface ITelematicsService
    {
        Task<Vehicle> GetVin(string vehicleName);
    }
}
