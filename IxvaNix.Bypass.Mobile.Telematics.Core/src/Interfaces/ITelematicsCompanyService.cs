/*
 * Declares asynchronous calls that report whether a carrier is available and return its Carrier
 * model.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Telematics.Core.Models;

namespace IxvaNix.Bypass.Mobile.Telematics.Core.Interfaces
{
    public interface ITelematicsCompanyService
    {
        Task<bool> IsCarrierAvailable();

        Task<Carrier> GetCarrier();
    }
}
