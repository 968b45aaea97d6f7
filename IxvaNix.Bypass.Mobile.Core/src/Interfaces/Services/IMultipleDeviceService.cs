/*
 * Checks and claims the username session and a vehicle session by plate and state, and releases
 * all sessions for a vehicle.
 */
using IxvaNix.Bypass.Mobile.Core.Models;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IMultipleDeviceService
    {
        Task<SessionStatusType> IsUsernameSessionAvailable();

        Task<SessionStatusType> IsVehicleSessionAvailable(string plate, string state);

        Task ClaimUsernameSession();

        Task ClaimVehicleSession(string plate, string state);

        Task ReleaseAllSessions(string plate, string state);
    }
}
