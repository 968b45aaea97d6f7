/*
 * A data-access contract that asynchronously takes a vehicle name and yields a Vehicle model.
 */
using IxvaNix.Bypass.Mobile.Core.Models;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    public interface ITelematicsRepository
    {
        Task<Vehicle> GetVin(string vehicleName);
    }
}
