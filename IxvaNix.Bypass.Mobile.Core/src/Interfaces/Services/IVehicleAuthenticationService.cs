/*
 * Contract that authenticates a vehicle by VIN with a telematics provider, flagging whether the
 * attempt runs in the background.
 */
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Security;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IVehicleAuthenticationService
    {
        Task<AuthenticationResult> Authenticate(string vin, TelematicsProvider provider, bool isBackgroundAuthentication);
    }
}
