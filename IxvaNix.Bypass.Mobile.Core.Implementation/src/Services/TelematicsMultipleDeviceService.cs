/*
 * Implements the multiple-device session contract without any conflict handling: both availability
 * checks set their status field to NoConflict and return it, and the claim and release methods
 * complete at once without touching any state.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class TelematicsMultipleDeviceService : IMultipleDeviceService
    {
        /// <summary>
        /// Written only by the availability checks, so after the first call it holds NoConflict;
        /// nothing in this class reads it.
        /// </summary>
        private SessionStatusType _userSessionStatus;
        private SessionStatusType _vehicleSessionStatus;

        public Task ClaimUsernameSession()
        {
            return Task.CompletedTask;
        }

        public Task ClaimVehicleSession(string plate, string state)
        {
            return Task.CompletedTask;
        }

        public Task<SessionStatusType> IsUsernameSessionAvailable()
        {
            _userSessionStatus = SessionStatusType.NoConflict;
            return Task.FromResult(_userSessionStatus);
        }

        public Task<SessionStatusType> IsVehicleSessionAvailable(string plate, string state)
        {
            _vehicleSessionStatus = SessionStatusType.NoConflict;
            return Task.FromResult(_vehicleSessionStatus);
        }

        public Task ReleaseAllSessions(string plate, string state)
        {
            return Task.CompletedTask;
        }
    }

}
