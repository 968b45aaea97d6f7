/*
 * Asynchronous contract that reports vehicle connection and returns the VIN as a plain string.
 */
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Telematics.Core.Interfaces
{
    public interface ITelematicsVehicleService
    {
        Task<bool> IsVehicleConnected();

        Task<string> GetVin();
    }
}
