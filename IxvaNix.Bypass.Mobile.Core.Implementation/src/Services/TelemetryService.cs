/*
 * Records and uploads GPS telemetry for the assigned vehicle. Significant location updates from
 * the geolocator are saved to a local repository at most once per minute, and only while in
 * driving mode, with the remote MaxTollsFeature flag on, a signed-in user and the
 * LocationCollection setting enabled. Stored points are uploaded in pages of up to 1000, one
 * request per device, when the timer fires or internet access returns, and each group is deleted
 * locally once it is accepted. The enabled setting is cached per user and refreshed by the
 * settings-toggled message. Stop and the finalizer both detach every handler and dispose the
 * timer.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using System;
using Xamarin.Essentials;
using Serilog;
using IxvaNix.Bypass.Mobile.Core.Routing;
using IxvaNix.Bypass.Mobile.Core.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class TelemetryService : ITelemetryService
    {
        private readonly IAppSettingsService _appSettingsService;
        private readonly IRemoteConfigurationService _remoteConfigurationService;
        private readonly IAuthenticationService _authenticationService;
        private readonly ITelemetryRepository _telemetryRepository;
        private readonly IVehicleService _vehicleService;
        private readonly IDrivingModeRouter _drivingModeRouter;
        /// <summary>
        /// Periodic trigger for SendGpsEvents, set up in the constructor and disposed in Stop and
        /// in the finalizer.
        /// </summary>
        private readonly Timer _sendEventTimer;
        /// <summary>
        /// Reentrancy guard: it is set while SendGpsEvents runs and cleared in its finally block,
        /// so a call made meanwhile returns at once.
        /// </summary>
        private bool _sendingEvents;
        private readonly IGeolocatorService _geolocatorService;
        /// <summary>
        /// Cached LocationCollection value for UserName; null means it has not been read yet, and
        /// it is reset whenever the signed-in user changes.
        /// </summary>
        private bool? IsTelemetryEnabled { get; set; } = null;
        private string UserName { get; set; } = null;
        /// <summary>
        /// Time of the last successful local save; MinValue lets the very first point pass the
        /// one-minute throttle.
        /// </summary>
        private DateTimeOffset LastSaveTime { get; set; } = DateTimeOffset.MinValue;

        public TelemetryService(IAppSettingsService appSettingsService,
            IRemoteConfigurationService remoteConfigurationService,
            IAuthenticationService authenticationService,
            ITelemetryRepository telemetryRepository,
            IVehicleService vehicleService,
            IDrivingModeRouter drivingModeRouter,
            IGeolocatorService geolocatorService)
        {
            Log.Debug("TelemetryService Created");
            _appSettingsService = appSettingsService;
            _remoteConfigurationService = remoteConfigurationService;
            _authenticationService = authenticationService;
            _telemetryRepository = telemetryRepository;
            _vehicleService = vehicleService;
            _drivingModeRouter = drivingModeRouter;
            _geolocatorService = geolocatorService;
            _sendingEvents = false;
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
            _geolocatorService.SignificantPointUpdated += OnLocationUpdated;
            MessagingCenter.Subscribe<IMessagingCenter, AppSetting>(this, "APP_SETTINGS_TOGGLED", OnSettingsToggled, MessagingCenter.Instance);

            // The arguments 30000 and 600000 act as the start delay and repeat interval in
            // milliseconds: the first upload comes after 30 seconds, then one every 10 minutes.
            _sendEventTimer = new Timer(async (state) => {
                await SendGpsEvents();
            }, null, 30000, 600000);
        }

        ~TelemetryService()
        {
            Log.Debug("TelemetryService Destroyed");
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
            _geolocatorService.SignificantPointUpdated -= OnLocationUpdated;
            MessagingCenter.Unsubscribe<IMessagingCenter, AppSetting>(this, "APP_SETTINGS_TOGGLED");
            _sendEventTimer?.Dispose();
        }

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Only a change that leaves full internet access starts an upload; every other access
            // level is ignored.
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                Log.Debug("Connectivity Changed so sending GPS events");
                AsyncHelper.FireAndForget(async () => { await SendGpsEvents(); });
            }
        }

        private void OnSettingsToggled(IMessagingCenter sender, AppSetting newSetting)
        {
            if (newSetting?.Name != "LocationCollection")
            {
                return;
            }
            Log.Debug("Max Tolls setting toggled to {newValue}", newSetting.Value);

            IsTelemetryEnabled = AppSettingHelper.AsBoolean(newSetting);
        }

        public void OnLocationUpdated(CurrentTrip trip)
        {
            if (trip.SignificantCurrentPoint == null)
            {
                return;
            }

            // Blocks the event callback until the save, including its driving-mode, remote-config
            // and user lookups, has finished.
            AsyncHelper.RunSync(async () => { await SaveGpsEvent(trip.SignificantCurrentPoint); });
        }

        public void Stop()
        {
            // Any exception while detaching or disposing is swallowed, so Stop never throws.
            try
            {
                _sendEventTimer?.Dispose();
                Connectivity.ConnectivityChanged -= OnConnectivityChanged;
                _geolocatorService.SignificantPointUpdated -= OnLocationUpdated;
                MessagingCenter.Unsubscribe<IMessagingCenter, AppSetting>(this, "APP_SETTINGS_TOGGLED");
            }
            catch
            {
                //do nothing
            }
        }

        private async Task SaveGpsEvent(TripPoint point)
        {
            // Throttle: with the last save at 10:00:00, a point at 10:00:45 gives 45000 ms and is
            // dropped, while one at 10:01:00 passes. Only successful saves move LastSaveTime, so
            // after a failed save the next point is tried at once.
            var timeSince = DateTimeOffset.Now - LastSaveTime;
            if (timeSince.TotalMilliseconds < 60000)
            {
                return;
            }

            var inDrivingMode = await _drivingModeRouter.CheckIsInDrivingMode();
            if (!inDrivingMode)
                return;

            if (!await GetTelemetryEnabledSetting())
                return;

            var vehicle = await _vehicleService.GetAssigned();
            // Vehicles whose DeviceId is 0 get no events, so every stored event carries a nonzero
            // DeviceId, which is later used for grouping.
            if (vehicle.DeviceId == 0)
                return;

            Log.Debug("Saving GPS Event for device {DeviceId}, Lat: {Latitude}, Long: {Longitude}, Speed: {Speed}, Bearing: {Bearing}, Accuracy: {Accuracy}",
                vehicle.DeviceId, point.Latitude, point.Longitude, point.Speed, point.Bearing, point.Accuracy);
            // Timestamp is in Unix seconds and Timezone is the local UTC offset in seconds, e.g.
            // 3600 for UTC+1.
            var now = DateTimeOffset.Now;
            var evt = new GpsTraceLocation
            {
                Latitude = point.Latitude,
                Longitude = point.Longitude,
                Timestamp = now.ToUnixTimeSeconds(),
                Timezone = now.Offset.TotalSeconds,
                Speed = point.Speed,
                Direction = point.Bearing,
                LocationAccuracy = point.Accuracy,
                DeviceId = vehicle.DeviceId
            };
            var saved = await _telemetryRepository.SaveLocalGpsEvent(evt);
            if (saved)
            {
                LastSaveTime = DateTimeOffset.Now;
            }
            else
            {
                Log.Debug("Failed to save GPS event");
            }
        }

        public async Task SendGpsEvents()
        {
            bool eventsFailed = false;

            if (_sendingEvents)
            {
                return;
            }

            _sendingEvents = true;

            try
            {
                GpsTraceLocation[] events;
                do
                {
                    // Fetches up to 1000 of the oldest stored events. Sent groups are deleted, so
                    // the next pass returns the following page; the loop repeats only when a full
                    // page came back and no group failed.
                    events = await _telemetryRepository.GetOldestGpsEvents(1000);

                    Log.Debug("Sending {EventCount} GPS events. Network Access: {NetworkAccess}", events?.Length ?? 0, Connectivity.NetworkAccess);

                    // Without internet the events stay stored for a later trigger, and the finally
                    // block still clears the guard.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        return;
                    }

                    if (events == null || events.Length == 0)
                    {
                        return;
                    }

                    Log.Information("Sending {EventCount} GPS events.", events?.Length ?? 0);

                    // One request per device: a page holding events for devices 7 and 9 becomes
                    // two GpsTraceEvent posts, with DeviceNumber 7 and 9.
                    var groupedEvents = events.GroupBy(x => x.DeviceId);
                    foreach (var group in groupedEvents)
                    {
                        var eventsToSend = group.ToArray();
                        Log.Debug("Sending {EventCount} GPS events for device {DeviceId}", eventsToSend.Length, group.Key);
                        var gpsEvent = new GpsTraceEvent
                        {
                            PostedTime = DateTimeOffset.Now.ToUnixTimeSeconds(),
                            DeviceNumber = group.Key.ToString(),
                            GpsLocations = eventsToSend
                        };
                        var sent = await _telemetryRepository.SendGpsEvents(gpsEvent);
                        if (sent)
                        {
                            await _telemetryRepository.DeleteLocalGpsEvents(eventsToSend);
                        }
                        else
                        {
                            // A failed group stays stored and ends the loop after the current
                            // page, but the remaining groups in that page are still attempted.
                            eventsFailed = true;
                        }
                    }
                } while (!eventsFailed && events.Length == 1000);
            }
            catch(Exception ex)
            {
                // Errors are logged and not rethrown, so callers such as the timer callback never
                // see them.
                Log.Error(ex, "Error sending GPS events");
            }
            finally
            {
                _sendingEvents = false;
            }
        }

        private async Task<bool> GetTelemetryEnabledSetting()
        {
            // The remote flag gates every save and is read on each call, not cached.
            var featureEnabled = await _remoteConfigurationService.GetAsync<bool>("MaxTollsFeature");
            if (!featureEnabled)
            {
                return false;
            }

            var currentUser = await _authenticationService.GetCurrentUser();
            if (string.IsNullOrEmpty(currentUser?.Username))
            {
                return false;
            }

            // A different user clears the cached value, so one user's LocationCollection choice is
            // not applied to another.
            if (UserName != currentUser.Username)
            {
                IsTelemetryEnabled = null;
                UserName = currentUser.Username;
            }

            if (IsTelemetryEnabled != null)
            {
                return IsTelemetryEnabled.Value;
            }

            var setting = await _appSettingsService.GetGlobalSetting("LocationCollection");
            // When AsBoolean yields null for the global setting, telemetry defaults to enabled.
            IsTelemetryEnabled = AppSettingHelper.AsBoolean(setting) ?? true;
            return IsTelemetryEnabled.Value;
        }
    }
}
