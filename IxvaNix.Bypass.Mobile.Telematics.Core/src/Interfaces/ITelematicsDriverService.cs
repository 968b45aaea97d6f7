/*
 * Declares asynchronous calls that report whether a driver is logged in and return that Driver.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Telematics.Core.Models;

namespace IxvaNix.Bypass.Mobile.Telematics.Core.Interfaces
{
    public interface ITelematicsDriverService
    {
        Task<bool> IsLoggedIn();

        Task<Driver> GetLoggedInDriver();
    }
}
