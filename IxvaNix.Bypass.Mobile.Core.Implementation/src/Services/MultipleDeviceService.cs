/*
 * Tracks whether this device holds the username session and the vehicle session, using push topics
 * of the form session:username:<name> and session:vehicle:<PLATE>_<STATE>. Claiming subscribes to
 * the topic and records the claim in the session repository with this device's token. When a
 * notification on that topic carries another device's token, OnNotification marks the session
 * Rejected and broadcasts a MessagingCenter message. Status is cached per target username or plate
 * and state, and ReleaseAllSessions resets it to Unknown.
 */
namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    using Serilog;
    using System;
    using System.Threading.Tasks;
    using Plugin.Connectivity;
    using Xamarin.Forms;
    using Helpers;
    using Interfaces.Dependencies;
    using Interfaces.Repositories;
    using Interfaces.Services;
    using Models;

    public class MultipleDeviceService : IMultipleDeviceService
    {
        private IRemoteNotificationService _notificationService;
        private IAuthenticationService _authService;
        private ISessionRepository _sessionRepository;
        private ILocalNotificationManager _localNotificationManager;

        private SessionStatusType _userSessionStatus;
        private SessionStatusType _vehicleSessionStatus;

        private string _targetPlate;
        private string _targetState;
        private string _targetUsername;

        public MultipleDeviceService(IRemoteNotificationService notificationService, IAuthenticationService authService, ISessionRepository sessionRepository, ILocalNotificationManager localNotificationManager)
        {
            _authService = authService;
            _notificationService = notificationService;
            // Registered in the constructor, so notifications are handled for the whole lifetime
            // of the service, including before any claim.
            _notificationService.RegisterOnNotificationDelegate(OnNotification);
            _sessionRepository = sessionRepository;
            _localNotificationManager = localNotificationManager;
        }

        public async Task ClaimUsernameSession()
        {
            _targetUsername = (await _authService.GetCurrentUser()).Username.ToLower();

            // Without connectivity the status is set to Unknown before throwing, so a later
            // availability check asks the server again instead of trusting an old claim.
            if (!CrossConnectivity.Current.IsConnected)
            {
                _userSessionStatus = SessionStatusType.Unknown;
                throw new Exception("Cannot claim user session as there is no internet connectivity");
            }

            // If either the subscribe or the claim fails, the status falls back to Unknown and the
            // exception is rethrown to the caller.
            try
            {
                await _notificationService.Subscribe("session:username:" + _targetUsername);
                await _sessionRepository.ClaimSessionUser(_notificationService.DeviceToken);
                _userSessionStatus = SessionStatusType.IsClaimedByMe;
            }
            catch (Exception ex)
            {
                _userSessionStatus = SessionStatusType.Unknown;
                throw ex;
            }
        }

        public async Task ClaimVehicleSession(string plate, string state)
        {
            // Plate and state are upper-cased for the topic, the claim and comparisons, as Get and
            // Release use them.
            _targetPlate = plate.ToUpper();
            _targetState = state.ToUpper();

            if (!CrossConnectivity.Current.IsConnected)
            {
                _vehicleSessionStatus = SessionStatusType.Unknown;
                throw new Exception("Cannot claim vehicle session as there is no internet connectivity");
            }

            try
            {
                await _notificationService.Subscribe("session:vehicle:" + _targetPlate + "_" + _targetState);
                await _sessionRepository.ClaimSessionVehicle(_targetPlate, _targetState, _notificationService.DeviceToken);
                _vehicleSessionStatus = SessionStatusType.IsClaimedByMe;
            }
            catch (Exception ex)
            {
                _vehicleSessionStatus = SessionStatusType.Unknown;
                throw ex;
            }
        }

        /// <summary>
        /// A cached status other than Unknown is returned without a server call; a changed user
        /// resets the cache first. The status looked up from the repository is returned but not
        /// stored, so later calls query again until a claim or a rejection sets the field.
        /// </summary>
        public async Task<SessionStatusType> IsUsernameSessionAvailable()
        {
            var currentUser = await _authService.GetCurrentUser();
            // handle user change case
            if (_targetUsername != currentUser.Username.ToLower())
            {
                _userSessionStatus = SessionStatusType.Unknown;
                _targetUsername = currentUser.Username.ToLower();
            }

            if (_userSessionStatus != SessionStatusType.Unknown)
            {
                return _userSessionStatus;
            }

            if (!CrossConnectivity.Current.IsConnected)
            {
                throw new Exception("Cannot obtain user session as there is no internet connectivity");
            }

            var deviceId = await _sessionRepository.GetSessionUser();

            return GetSessionStatusFromDeviceId(deviceId);
        }

        public async Task<SessionStatusType> IsVehicleSessionAvailable(string plate, string state)
        {
            // handle vehicle change case
            if (_targetPlate != plate.ToUpper() || _targetState != state.ToUpper())
            {
                _vehicleSessionStatus = SessionStatusType.Unknown;
                _targetPlate = plate.ToUpper();
                _targetState = state.ToUpper();
            }

            if (_vehicleSessionStatus != SessionStatusType.Unknown)
            {
                return _vehicleSessionStatus;
            }

            if (!CrossConnectivity.Current.IsConnected)
            {
                throw new Exception("Cannot obtain user session as there is no internet connectivity");
            }

            var deviceId = await _sessionRepository.GetSessionVehicle(_targetPlate, _targetState);

            return GetSessionStatusFromDeviceId(deviceId);
        }

        /// <summary>
        /// Three steps run in turn, and the failures of each are logged and swallowed: unsubscribe
        /// from all topics, release whichever sessions this device claimed, then reset the local
        /// status and vehicle target. The reset happens even when a release fails, so the next
        /// check goes back to the server.
        /// </summary>
        public async Task ReleaseAllSessions(string plate, string state)
        {
            // unsubscribe from notifications
            try
            {
                _notificationService.UnsubscribeAll();
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error unsubscribing from notifications for vehicle {state} {plate}", state, plate);
            }

            // release sessions
            try
            {
                // Already-completed tasks are used for sessions this device did not claim, so a
                // single Task.WhenAll covers every combination.
                var task1 = Task.FromResult("");
                var task2 = Task.FromResult("");

                if (_userSessionStatus == SessionStatusType.IsClaimedByMe)
                {
                    task1 = _sessionRepository.ReleaseSessionUser(_notificationService.DeviceToken);
                }

                if (_vehicleSessionStatus == SessionStatusType.IsClaimedByMe)
                {
                    task2 = _sessionRepository.ReleaseSessionVehicle(plate.ToUpper(), state.ToUpper(), _notificationService.DeviceToken);
                }

                // let both tasks run in parallel until done
                await Task.WhenAll(task1, task2);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error releasing sessions for vehicle {state} {plate}", state, plate);
            }

            // reset local states
            _vehicleSessionStatus = SessionStatusType.Unknown;
            _userSessionStatus = SessionStatusType.Unknown;
            _targetPlate = null;
            _targetState = null;
        }

        /// <summary>
        /// A notification counts only when its tag equals the current target topic and its Extra
        /// differs from this device's token, so one carrying this device's own token is ignored.
        /// Rejected is not Unknown, so the availability checks keep returning it from cache until
        /// the target changes or sessions are released or claimed again.
        /// </summary>
        private void OnNotification(CrossPlatformNotification notification)
        {
            // check if another device claimed vehicle session
            if (notification.Tag == "session:vehicle:" + _targetPlate + "_" + _targetState)
            {
                if (notification.Extra != _notificationService.DeviceToken)
                {
                    _vehicleSessionStatus = SessionStatusType.Rejected;

                    // The local notification is raised only on Android; the MessagingCenter
                    // message is sent on every platform.
                    if (Device.RuntimePlatform == "Android")
                    {
                        _localNotificationManager.CreateNotification("IxvaNix Mobile", "Your vehicle is currently in use on another device");
                    }

                    MessagingCenter.Send<IMultipleDeviceService>(this, "Messages.Notification.VehicleSessionRejected");
                }
            }

            // check if another device claimed username session
            if (notification.Tag == "session:username:" + _targetUsername)
            {
                if (notification.Extra != _notificationService.DeviceToken)
                {
                    _userSessionStatus = SessionStatusType.Rejected;

                    if (Device.RuntimePlatform == "Android")
                    {
                        _localNotificationManager.CreateNotification("IxvaNix Mobile", "Your username is currently in use on another device");
                    }

                    MessagingCenter.Send<IMultipleDeviceService>(this, "Messages.Notification.UsernameSessionRejected");
                }
            }
        }

        /// <summary>
        /// Maps the device id stored for a session: null or empty means free, this device's push
        /// token means claimed by this device, and anything else means another device. Example:
        /// with token "abc", an id of "abc" gives IsClaimedByMe and "xyz" gives IsClaimedByOther.
        /// </summary>
        private SessionStatusType GetSessionStatusFromDeviceId(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                return SessionStatusType.IsAvailable;
            }
            if (deviceId == _notificationService.DeviceToken)
            {
                return SessionStatusType.IsClaimedByMe;
            }
            return SessionStatusType.IsClaimedByOther;
        }
    }
}
