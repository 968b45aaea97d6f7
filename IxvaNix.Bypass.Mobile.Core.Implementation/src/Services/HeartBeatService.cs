/*
 * Sends an in-motion heartbeat through the telemetry repository, but only when the current user's
 * username equals the literal "{ALLUSERS}". For any other user the call completes without sending
 * anything.
 */
namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    using System.Threading.Tasks;
    using Interfaces.Repositories;
    using Interfaces.Services;

    /// <seealso cref="IHeartBeatService" />
    public class HeartBeatService : IHeartBeatService
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly ITelemetryRepository _telemetryRepository;

        public HeartBeatService(IAuthenticationService authenticationService, ITelemetryRepository telemetryRepository)
        {
            _authenticationService = authenticationService;
            _telemetryRepository = telemetryRepository;
        }

        public async Task SendInMotionHeartbeatEvent()
        {
            var user = await _authenticationService.GetCurrentUser();
            if (user.Username == "{ALLUSERS}")
            {
                await _telemetryRepository.SendInMotionHeartbeatEvent();
            }
        }
    }
}
