/*
 * Watches the vehicle's position during driving mode, refetches nearby alerts when the vehicle has
 * moved far enough, and turns each fetched alert into a geofence whose enter and exit callbacks
 * drive the alert flow. The constructor wires location updates, app lifecycle events and the
 * driving mode page's open and close messages. StartListening prepares a session by loading the
 * assigned vehicle, setting the refetch distances and reading the foreground notification setting
 * that the enter path uses. Fetch results are reconciled in ProcessProximityAlerts against
 * _registeredAlerts. Entering a fence broadcasts, notifies, presents the alert and records it in
 * _activeAlerts, and exiting reverses that and posts the event; polyline alerts first get an outer
 * circle whose entry registers the inner polyline fence.
 */
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Routing;
using IxvaNix.Bypass.Mobile.Core.Security;
using Plugin.Connectivity;
using IxvaNix.Common.Geofencing;
using IxvaNix.Common.Geofencing.Geofences;
using IxvaNix.Common.Geofencing.Guards;
using IxvaNix.Common.Geofencing.Filters;
using IxvaNix.Common.Gis;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Microsoft.AppCenter.Analytics;
using FMTimer = IxvaNix.Bypass.Mobile.Core.Generic.Timer;
using TripPoint = IxvaNix.Bypass.Mobile.Core.Models.TripPoint;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    /// <summary>
    /// The general catches in this class wrap only the analytics tracking, so a failure while
    /// building or sending those properties is logged and the alert flow carries on.
    /// </summary>
    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Catch all geofence library exceptions until updated.")]
    public class AlertsListenerService : IAlertsListenerService
    {
        /// <summary>
        /// Set by StartListening from the assigned vehicle; read for the VIN in analytics and sent
        /// with exit events, where a null value is looked up again.
        /// </summary>
        Vehicle _currentVehicle;
        /// <summary>
        /// Alerts the vehicle is currently inside, keyed by geofence id (the alert's LookupId),
        /// holding the trip point at entry and the alert. A key here blocks repeat entries until
        /// the exit path removes it.
        /// </summary>
        readonly Dictionary<string, Tuple<TripPoint, Alert>> _activeAlerts = new Dictionary<string, Tuple<TripPoint, Alert>>();
        /// <summary>
        /// LookupIds whose geofence was registered; for polyline alerts the id is recorded while
        /// only the outer_ circle exists, so the fetch diff in ProcessProximityAlerts still matches
        /// it.
        /// </summary>
        readonly List<string> _registeredAlerts = new List<string>();
        /// <summary>
        /// Ids dismissed by the congestion timeout while still inside their fence; they suppress
        /// re-entry until the alert exits or drops out of the fetch results.
        /// </summary>
        IList<string> _timedOutAlerts = new List<string>();
        /// <summary>
        /// At most one timeout timer exists; a newer congestion entry cancels and replaces it.
        /// </summary>
        FMTimer _alertTimeOutTimer;

        /// <summary>
        /// Refetch distances in metres, set by CalculateFetchFrequencyRadius and compared in
        /// LocationUpdated.
        /// </summary>
        float _motionAlertFetchFrequency, _realtimeIncidentFetchFrequency;
        /// <summary>
        /// The (0, 0) start values are never measured against, since _forceFetch makes the first
        /// location update fetch and overwrite both origins.
        /// </summary>
        Tuple<double, double> _lastMotionAlertFetchCoordinates = new Tuple<double, double>(0, 0);
        Tuple<double, double> _lastRealtimeAlertFetchCoordinates = new Tuple<double, double>(0, 0);

        /// <summary>
        /// Makes the next location update fetch both alert kinds regardless of distance or
        /// connectivity; StartListening sets it again for each session.
        /// </summary>
        bool _forceFetch = true;
        /// <summary>
        /// _drivingModeStarted keeps StartListening's setup to once per session until StopListening
        /// clears it; _foregroundAlertNotifEnabled is filled by GetAlertNotifSetting.
        /// </summary>
        bool _drivingModeStarted, _foregroundAlertNotifEnabled;
        /// <summary>
        /// Set by lifecycle events and also by the orchestrator helpers at the end:
        /// ForeGroundAppForDecisions can only set it true, PutTspAppBackIntoForeground can only set
        /// it false.
        /// </summary>
        bool _isAppInForeground = true;

        readonly ICoreServices _coreServices;
        readonly IGeolocatorService _geolocatorService;
        readonly IReliableMessageService _reliableMessageService;
        readonly IDrivingModeRouter _uiRouter;
        readonly IVehicleService _vehicleService;
        readonly IAlertService _alertService;
        readonly INotificationScheduler _notificationScheduler;
        readonly ILocalNotificationManager _localNotificationManager;
        readonly IAlertSettingsService _alertSettingsService;
        readonly IAppSettingsService _appSettingsService;
        readonly IAppLifeCycleService _appLifeCycleService;
        readonly ITSPIntegrationService _tspIntegrationService;
        readonly IFullScreenNotificationOrchestratorService _fullScreenNotificationOrchestrator;
        readonly INativeInteractionService _nativeInteractionService;
        readonly IOfflineSyncManager<AlertTypeSync> _alertTypeSyncService;
        readonly IAlertRepository _alertRepository;

        public AlertsListenerService(ICoreServices coreServices,
                                     IGeolocatorService geolocatorService,
                                     IReliableMessageService reliableMessageService,
                                     IDrivingModeRouter uiRouter,
                                     IVehicleService vehicleService,
                                     IAlertService alertService,
                                     INotificationScheduler notificationScheduler,
                                     ILocalNotificationManager localNotificationManager,
                                     IAlertSettingsService alertSettingsService,
                                     IAppSettingsService appSettingsService,
                                     IAppLifeCycleService appLifeCycleService,
                                     ITSPIntegrationService tspIntegrationService,
                                     IFullScreenNotificationOrchestratorService fullScreenNotificationOrchestrator,
                                     INativeInteractionService nativeInteractionService,
                                     IOfflineSyncManager<AlertTypeSync> alertTypeSyncService,
                                     IAlertRepository alertRepository)
        {
            _coreServices = coreServices;
            _geolocatorService = geolocatorService;
            _reliableMessageService = reliableMessageService;
            _uiRouter = uiRouter;
            _vehicleService = vehicleService;
            _alertService = alertService;
            _appSettingsService = appSettingsService;
            _notificationScheduler = notificationScheduler;
            _localNotificationManager = localNotificationManager;
            _alertSettingsService = alertSettingsService;
            _appLifeCycleService = appLifeCycleService;
            _tspIntegrationService = tspIntegrationService;
            _fullScreenNotificationOrchestrator = fullScreenNotificationOrchestrator;
            _nativeInteractionService = nativeInteractionService;
            _alertTypeSyncService = alertTypeSyncService;
            _alertRepository = alertRepository;

            // Each significant point goes to LocationUpdated, which decides whether to refetch
            // alerts.
            _geolocatorService.SignificantPointUpdated += LocationUpdated;

            // Lifecycle events keep _isAppInForeground current, which decides whether an entry
            // shows a push notification.
            _appLifeCycleService.OnBackgrounded += OnBackground;
            _appLifeCycleService.OnForegrounded += OnForeground;

            // The driving mode page's open and close messages bracket a listening session through
            // StartListening and StopListening.
            MessagingCenter.Subscribe<IDrivingModeRouter>(this, "DRIVING_MODE_PAGE_OPENED", (sender) =>
            {
                AsyncHelper.RunSync(() => StartListening());
            });

            MessagingCenter.Subscribe<IDrivingModeRouter>(this, "DRIVING_MODE_PAGE_CLOSED", (sender) =>
            {
                AsyncHelper.RunSync(() => StopListening());
            });
        }

        /// <summary>
        /// Detaches the handlers and message subscriptions added in the constructor.
        /// </summary>
        ~AlertsListenerService()
        {
            _geolocatorService.SignificantPointUpdated -= LocationUpdated;

            _appLifeCycleService.OnBackgrounded -= OnBackground;
            _appLifeCycleService.OnForegrounded -= OnForeground;

            MessagingCenter.Unsubscribe<IDrivingModeRouter>(this, "DRIVING_MODE_PAGE_OPENED");
            MessagingCenter.Unsubscribe<IDrivingModeRouter>(this, "DRIVING_MODE_PAGE_CLOSED");
        }

        public void OnForeground() => _isAppInForeground = true;
        public void OnBackground() => _isAppInForeground = false;

        /// <summary>
        /// Does nothing while a session is running, so repeated page-open messages don't reload
        /// state. The cleared-alerts subscription is removed before it is added so only one handler
        /// exists. _drivingModeStarted is set last, so if any awaited step throws, the next call
        /// runs the whole setup again.
        /// </summary>
        public async Task StartListening()
        {
            Log.Debug("Start listening for alerts drivingModeStarted: {DrivingModeStarted}", _drivingModeStarted);

            if (!_drivingModeStarted)
            {
                // Forcing the fetch makes the first point of the new session load alerts even if
                // the vehicle is near the previous session's fetch origin.
                _forceFetch = true;
                _currentVehicle = await _vehicleService.GetAssigned();

                CalculateFetchFrequencyRadius();

                MessagingCenter.Unsubscribe<IDrivingModeRouter>(this, "DRIVING_MODE_ALERTS_CLEARED");
                MessagingCenter.Subscribe<IDrivingModeRouter>(this, "DRIVING_MODE_ALERTS_CLEARED", (sender) =>
                {
                    AsyncHelper.RunSync(() => PutTspAppBackIntoForeground());
                });

                await GetAlertNotifSetting();

                await _alertRepository.SyncDynamicImages(false);

                _drivingModeStarted = true;
            }
        }

        /// <summary>
        /// Clearing _registeredAlerts means the next ProcessProximityAlerts call treats every
        /// fetched alert as new and registers it again.
        /// </summary>
        public async Task StopListening()
        {
            Log.Debug("Stop listening for alerts");
            _drivingModeStarted = false;
            _registeredAlerts.Clear();

            await _geolocatorService.StopTripAsync();

            MessagingCenter.Unsubscribe<IDrivingModeRouter>(this, "DRIVING_MODE_ALERTS_CLEARED");
        }

        /// <summary>
        /// Reconciles geofences with the alerts the alert service now holds: ids no longer returned
        /// lose both their plain and outer_ fence, ids still returned are dropped from the to-add
        /// list, and whatever remains is registered. Example: registered {A, B} and fetched {B, C}
        /// gives A unregistered, B kept and C registered. Both fetch methods call it after their
        /// own fetch.
        /// </summary>
        void ProcessProximityAlerts()
        {
            Log.Debug("Enter Method Registered alerts:{ActiveAlertCount} Geofence Count: {GeofenceCount}", this._registeredAlerts.Count, GeofenceManager.Current.GetRegisteredGeofences().Count);

            // ToList makes a separate list, so matched entries can be removed below without
            // touching the service's collection.
            List<Alert> closeAlerts = _alertService.Get().ToList();

            var removeIds = new List<string>();         // keep track of the alerts we unregister.
            foreach (var registeredAlert in this._registeredAlerts)
            {
                var existing = closeAlerts.FirstOrDefault(x => x.LookupId == registeredAlert);

                if (existing == null)                                   // If we don't find the alert within closeAlerts, it no longer exists.
                {
                    Log.Debug("Removing alert: {RegisteredAlert}", registeredAlert);
                    removeIds.Add(registeredAlert);                     // We don't remove from _registeredAlerts here because we are iterating over it. We do it down below.
                    GeofenceManager.Current.UnregisterGeofence(registeredAlert);
                    GeofenceManager.Current.UnregisterGeofence("outer_" + registeredAlert);
                }
                else                                                                            // Alert still exists
                {
                    closeAlerts.Remove(existing);  // Already registered, don't need to do it again.
                }
            }

            // Now I remove the extraneous ones from _registeredAlerts and _activeAlerts
            removeIds.ForEach(x =>
            {
                _registeredAlerts.Remove(x);
                // Dropping the id from _timedOutAlerts too keeps a later fetch of the same alert
                // from being suppressed on entry.
                _timedOutAlerts.Remove(x);

                // A removed alert the vehicle is still inside gets an exit built from the current
                // trip position, so its page is dismissed and its event posted as on a real exit.
                if (_activeAlerts.TryGetValue(x, out _))
                {
                    Log.Debug("Removing active alert: {RegisteredAlert}", x);
                    AlertExitCallback(null, new TriggerEventArgs() { Id = x, TriggeredBy = _geolocatorService.CurrentTrip.ToCurrentGeofenceTripPoint() });
                }
            });


            // Now add the new ones

            foreach (var alert in closeAlerts)
            {
                Log.Debug("Registering new alert: {AlertName} | {AlertTypeCategory}({AlertId} | Lat:{AlertLat} | Long: {AlertLong})",
                    alert.Name, alert.AlertTypeCategory, alert.Id, alert.Latitude, alert.Longitude);

                // Only these three DetectionAlgorithm strings are handled; any other value
                // registers nothing and stays out of _registeredAlerts, so it comes through this
                // loop again on every fetch.
                if (alert.DetectionAlgorithm == "Circular")
                {
                    var circle = new Circle(alert.Radius, alert.Latitude, alert.Longitude, new SpeedGuard(5));

                    GeofenceManager.Current.RegisterGeofence(alert.LookupId, circle, false,
                        entered: AlertEnterCallback,
                        exited: AlertExitCallback);

                    _registeredAlerts.Add(alert.LookupId);
                }
                else if (alert.DetectionAlgorithm == "CircularWithBearing")
                {
                    // DirectionOfTravel is turned into a bearing for the directional fence.
                    var directionDegrees = alert.DirectionOfTravel.GetBearingFromDirection();
                    var directionalCircle = new CircleWithBearing(alert.Latitude, alert.Longitude, directionDegrees, alert.Radius, 45, new SpeedGuard(5));

                    GeofenceManager.Current.RegisterGeofence(alert.LookupId, directionalCircle, false,
                    entered: AlertEnterCallback,
                        exited: AlertExitCallback);

                    _registeredAlerts.Add(alert.LookupId);
                }
                else if (alert.DetectionAlgorithm == "Polyline")
                {
                    // Only the outer circle is registered here, under the outer_ prefix; the base
                    // LookupId goes into _registeredAlerts so the diff above matches it and
                    // unregisters both ids when the alert disappears.
                    var outergeoFenceCircle = new Circle(alert.Radius, alert.Latitude, alert.Longitude);

                    var outerGeofenceId = "outer_" + alert.LookupId;

                    GeofenceManager.Current.RegisterGeofence(outerGeofenceId, outergeoFenceCircle, false,
                        entered: OutergeofenceEnterCallback,
                        exited: OutergeofenceExitCallback);

                    _registeredAlerts.Add(alert.LookupId);

                    //After reaching the OuterGeofence we add the inner


                }
            }

            Log.Debug("Exit Method Registered alerts:{ActiveAlertCount} Geofence Count: {GeofenceCount} Added Alerts {CloseAlertsCount} ", this._registeredAlerts.Count, GeofenceManager.Current.GetRegisteredGeofences().Count, closeAlerts.Count);
        }

        /// <summary>
        /// Called by the geofence library when the vehicle enters an outer_ circle.
        /// </summary>
        private void OutergeofenceEnterCallback(object source, TriggerEventArgs args)
        {
            OnOutergeofenceEnterCallbackAsync(args);
        }

        /// <summary>
        /// Runs synchronously. If the alert is gone from the service nothing is registered. The
        /// inner fence reuses the base LookupId, so its enter and exit go through the normal alert
        /// callbacks and its _activeAlerts key matches _registeredAlerts.
        /// </summary>
        private void OnOutergeofenceEnterCallbackAsync(TriggerEventArgs args)
        {
            // Strips the prefix to recover the base id, e.g. outer_abc becomes abc.
            var basegeofenceId = args.Id.Replace("outer_", "");

            var alert = _alertService.Get(basegeofenceId);

            if (alert == null)
                return;

            if (alert.DetectionAlgorithm == "Polyline")
            {
                //Add geofence to the points in the polyline
                var polylinePoints = PolyLineConverter.Decode(alert.EncodedPolyline).Select(x => new GisPosition(x.Latitude, x.Longitude)).ToArray();

                // Two time filters, 10 s and 2 s, are chained onto the fence before it is
                // registered.
                var innergeofence = new Polyline(alert.Latitude, alert.Longitude, 50, polylinePoints)
                    .AddTimeBasedConsecutiveMatchFilter(TimeSpan.FromSeconds(10))
                    .AddTimeDelayFilter(TimeSpan.FromSeconds(2));

                GeofenceManager.Current.RegisterGeofence(alert.LookupId, innergeofence, false,
                    entered: AlertEnterCallback,
                    exited: AlertExitCallback);
            }
        }

        /// <summary>
        /// Leaving the outer circle removes the inner fence and drops the id from
        /// _registeredAlerts, so the next fetch that still returns this alert registers its outer
        /// circle again. args.Id is rewritten in place so OnAlertExitedAsync gets the base id, and
        /// that path only acts if the alert had become active.
        /// </summary>
        private void OutergeofenceExitCallback(object source, TriggerEventArgs args)
        {
            args.Id = args.Id.Replace("outer_", "");

            GeofenceManager.Current.UnregisterGeofence(args.Id);

            _registeredAlerts.RemoveAll(x => x == args.Id);

            AsyncHelper.FireAndForget(() => OnAlertExitedAsync(args));
        }

        /// <summary>
        /// The synchronous geofence callback starts the async handler without awaiting it, passing
        /// the task to AsyncHelper.LogContinuationExceptions.
        /// </summary>
        void AlertEnterCallback(object source, TriggerEventArgs args) => AsyncHelper.LogContinuationExceptions(OnAlertEnteredAsync(args));

        /// <summary>
        /// An entry is ignored while its id is active or timed out, so repeated enter events for
        /// one fence produce one alert. Otherwise the steps run in order: analytics, broadcast and
        /// foregrounding if the category is enabled, push notification, recording in _activeAlerts,
        /// the congestion timeout, presenting the alert page, then the toll flag.
        /// </summary>
        async Task OnAlertEnteredAsync(TriggerEventArgs args)
        {
            Log.Warning("Enter with Id: {Id}", args.Id);

            if (!_activeAlerts.ContainsKey(args.Id) && !_timedOutAlerts.Contains(args.Id))
            {
                var alert = _alertService.Get(id: args.Id);

                // A missing alert records nothing, so a later enter event for the same id goes
                // through the whole check again.
                if (alert == null)
                {
                    Log.Warning("Alert not found in local store. Id: {Id}", args.Id);
                    return;
                }


                var alertEnabled = await _alertSettingsService.IsCategoryEnabled(alert.AlertTypeCategory);
                var alertImage = await this._alertService.GetAlertImageBase64String(alert);


                Log.Debug("Id: {Id} LookupId: {LookupId} CategoryEnabled: {AlertEnabled}", alert.Id, alert.LookupId, alertEnabled);

                try
                {
                    // The properties start from a copy of the shared AppCenter property set, so
                    // adding this event's keys leaves that set unchanged.
                    var alertTrackProps = new Dictionary<string, string>(AppCenterManager.Current.Properties)
                    {
                        {AppConstants.Settings.Vin, _currentVehicle.Vin},
                        {"EventDateTime", DateTime.UtcNow.ToString()},
                        {"AlertId", alert.Id},
                        {"AlertName", alert.Name},
                        {"AlertCategory", alert.AlertTypeCategory},
                        {"TriggerLat", args.TriggeredBy.Latitude.ToString()},
                        {"TriggerLon", args.TriggeredBy.Longitude.ToString()},
                        {"TriggerBearing", args.TriggeredBy.Bearing.ToString()},
                        {"TriggerSpeed", args.TriggeredBy.Speed.ToString()},
                        {"Classification", alert.Classification.ToString()},
                        {"SiteDistance", alert.SiteDistance.ToString()},
                        {"IsEnabled", alertEnabled.ToString()}
                    };

                    Analytics.TrackEvent("Alert Entered", alertTrackProps);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "An error occurred");
                }

                // Disabled categories still get analytics, an _activeAlerts entry and the alert
                // page; only the broadcast, the foregrounding and the push notification depend on
                // alertEnabled.
                if (alertEnabled)
                {
                    _nativeInteractionService.BroadcastEvent(new BroadcastEvent()
                    {
                        Id = alert.LookupId,
                        Name = alert.Name,
                        Priority = Priority.High,
                        AlertType = BroadcastClassification.Alert,
                        AlertTypeCategory = alert.AlertTypeCategory,
                        EnterOrExit = IsEnterOrExit.Enter,
                        AlertImageBase64 = alertImage
                    }, "com.ixvanix.motion.Event");

                    await ForeGroundAppForDecisions();
                }

                // Push is shown whenever the app is in the background, and in the foreground only
                // if the user setting allows it. ForeGroundAppForDecisions above may just have set
                // _isAppInForeground to true, which hands the choice to the setting.
                if ((_isAppInForeground && _foregroundAlertNotifEnabled) || !_isAppInForeground)
                {
                    await DisplayPushNotification(alert, alertEnabled, alertImage);
                }

                // Stored with the entry trip point, which the timeout analytics and the exit event
                // read later.
                _activeAlerts.Add(args.Id, new Tuple<TripPoint, Alert>(args.TriggeredBy.ToCoreTripPoint(), alert));

                // Only congestion alerts get a timeout. A running timer is cancelled and disposed
                // first, so only the newest congestion entry has one.
                if (alert.AlertTypeCategory == AppConstants.Settings.AlertTypeCategoryCongestion)
                {
                    if (_alertTimeOutTimer != null)
                    {
                        _alertTimeOutTimer.Cancel();
                        _alertTimeOutTimer.Dispose();
                        _alertTimeOutTimer = null;
                    }

                    // OnAlertTimeOut receives args.Id as its state object.
                    _alertTimeOutTimer = new FMTimer(OnAlertTimeOut, args.Id, 300000, 10000);
                }

                // ContinueWith runs whatever the outcome of the presentation, and the awaited task
                // is that continuation, so a failure showing the page is passed to the logging
                // helper and the toll step below still runs.
                await _uiRouter.PresentAlertInterface(alert).ContinueWith(AsyncHelper.LogContinuationExceptions);

                // Toll entry and toll exit alerts set the tracker's flag only after the page has
                // been presented.
                if (alert.AlertTypeCategory == AppConstants.Settings.AlertTypeCategoryTollEntry || alert.AlertTypeCategory == AppConstants.Settings.AlertTypeCategoryTollExit)
                {
                    TollAlertTracker.SetTollAlertFlag();
                }
            }
            else
            {
                Log.Debug("Alert not shown because it is already active or timed out. IsActive: {IsActive} IsTimedOut: {IsTimedOut}",
                    _activeAlerts.ContainsKey(args.Id), _timedOutAlerts.Contains(args.Id));
            }
        }

        /// <summary>
        /// Reads the alert settings on each call, so a change applies to the next alert. The title
        /// is built from the category, e.g. a category Toll gives "Approaching Toll"; the body is
        /// empty.
        /// </summary>
        private async Task DisplayPushNotification(Alert alert, bool alertEnabled, string alertImage)
        {
            if (alertEnabled)
            {
                var alertSetting = await _alertSettingsService.Get();

                if (alertSetting.PushNotificationsEnabled)
                {
                    await _localNotificationManager.CreateAlertNotification(
                        $"Approaching {alert.AlertTypeCategory}",
                        "", alertImage);
                }
            }
        }
        /// <summary>
        /// Same fire-and-log pattern as AlertEnterCallback; ProcessProximityAlerts also calls it
        /// directly with a null source for alerts dropped from a fetch.
        /// </summary>
        void AlertExitCallback(object source, TriggerEventArgs args) => AsyncHelper.LogContinuationExceptions(OnAlertExitedAsync(args));

        /// <summary>
        /// The timer field is cleared before anything else. If the alert has already exited nothing
        /// more happens. Otherwise the id joins _timedOutAlerts before the page is dismissed, so
        /// re-entering the fence isn't shown again; it stays in _activeAlerts so the later real
        /// exit still posts the event and clears both collections.
        /// </summary>
        async Task OnAlertTimeOut(object state)
        {
            _alertTimeOutTimer.Cancel();
            _alertTimeOutTimer.Dispose();
            _alertTimeOutTimer = null;

            // The state is the geofence id passed when the timer was created.
            var geofenceId = state as string;

            if (_activeAlerts.ContainsKey(geofenceId))
            {
                var alertTuple = _activeAlerts[geofenceId];

                var alert = alertTuple.Item2;

                _timedOutAlerts.Add(geofenceId);

                await _uiRouter.DismissAlertInterface(alert).ContinueWith(AsyncHelper.LogContinuationExceptions);

                try
                {
                    var alertEntry = alertTuple.Item1;

                    var alertTrackProps = new Dictionary<string, string>(AppCenterManager.Current.Properties)
                    {
                        {AppConstants.Settings.Vin, _currentVehicle.Vin},
                        {"EventDateTime", DateTime.UtcNow.ToString()},
                        {"AlertId", alert.Id},
                        {"AlertName", alert.Name},
                        {"AlertCategory", alert.AlertTypeCategory},
                        {"TriggerLat", alertEntry.Latitude.ToString()},
                        {"TriggerLon", alertEntry.Longitude.ToString()},
                        {"TriggerBearing", alertEntry.Bearing.ToString()},
                        {"TriggerSpeed", alertEntry.Speed.ToString()},
                        {"Classification", alert.Classification.ToString()},
                        {"SiteDistance", alert.SiteDistance.ToString()}
                    };

                    Analytics.TrackEvent("Alert Timed Out", alertTrackProps);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "An error occurred");
                }
            }
        }

        /// <summary>
        /// Only ids in _activeAlerts are processed; for any other id only the final foreground step
        /// runs. The id is removed from all three collections and its fence unregistered before any
        /// await, so a later exit for the same id finds nothing to do.
        /// </summary>
        async Task OnAlertExitedAsync(TriggerEventArgs args)
        {
            if (_activeAlerts.ContainsKey(args.Id))
            {
                var alertTuple = _activeAlerts[args.Id];

                _activeAlerts.Remove(args.Id);
                _timedOutAlerts.Remove(args.Id);
                _registeredAlerts.RemoveAll(x => x == args.Id);
                // After this, a fence for the id returns only when a later fetch still returns the
                // alert and ProcessProximityAlerts registers it again.
                GeofenceManager.Current.UnregisterGeofence(args.Id);

                var vehicle = _currentVehicle;
                var exitTripPoint = args.TriggeredBy.ToCoreTripPoint();
                var alertEntry = alertTuple.Item1;
                var alert = alertTuple.Item2;

                // _currentVehicle is null when StartListening hasn't run or found no vehicle, so
                // the assigned vehicle is looked up again.
                if (vehicle == null)
                {
                    vehicle = await _vehicleService.GetAssigned();
                }

                // Dismissal and the posted event both need the vehicle, the stored entry point and
                // the exit point; if any is null both are skipped, while the broadcast and
                // analytics below still run.
                if (vehicle != null && alertEntry != null && exitTripPoint != null)
                {
                    await _uiRouter.DismissAlertInterface(alert).ContinueWith(AsyncHelper.LogContinuationExceptions);
                    // The posted event carries both ends of the pass: the entry point stored in
                    // _activeAlerts and the exit point from the trigger.
                    await _reliableMessageService.PostAlertEvent(alert, vehicle, alertEntry, exitTripPoint);
                }

                // Mirrors the enter broadcast but has no image and is sent even for disabled
                // categories, whose entries never broadcast.
                _nativeInteractionService.BroadcastEvent(new BroadcastEvent()
                {
                    Id = alert.LookupId,
                    Name = alert.Name,
                    Priority = Priority.High,
                    AlertType = BroadcastClassification.Alert,
                    AlertTypeCategory = alert.AlertTypeCategory,
                    EnterOrExit = IsEnterOrExit.Exit,
                }, "com.ixvanix.motion.Event");

                try
                {
                    var alertTrackProps = new Dictionary<string, string>(AppCenterManager.Current.Properties)
                    {
                        {AppConstants.Settings.Vin, _currentVehicle.Vin},
                        {"EventDateTime", DateTime.UtcNow.ToString()},
                        {"AlertId", alert.Id},
                        {"AlertName", alert.Name},
                        {"AlertCategory", alert.AlertTypeCategory},
                        {"TriggerLat", args.TriggeredBy.Latitude.ToString()},
                        {"TriggerLon", args.TriggeredBy.Longitude.ToString()},
                        {"TriggerBearing", args.TriggeredBy.Bearing.ToString()},
                        {"TriggerSpeed", args.TriggeredBy.Speed.ToString()},
                        {"Classification", alert.Classification.ToString()}
                    };

                    Analytics.TrackEvent("Alert Exited", alertTrackProps);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "An error occurred");
                }

            }

            await PutTspAppBackIntoForeground();
        }

        /// <summary>
        /// Called once per session from StartListening; the two values are the thresholds
        /// LocationUpdated compares with the distance from each kind's last fetch origin.
        /// </summary>
        void CalculateFetchFrequencyRadius()
        {
            var motionAlertRadius = 15000;
            // Both radii are the 15 km the fetches ask for. Any radius above 5000 m refetches
            // 1000 m before its edge, so both give 15000 - 1000 = 14000 m. A radius of 5000 m or
            // less would instead refetch at 80 % of it, so 4000 gives 3200 m.
            _motionAlertFetchFrequency = motionAlertRadius > 5000 ? (motionAlertRadius - 1000) : (motionAlertRadius - (motionAlertRadius * 0.2f));

            var realtimeIncidentRadius = 15000;
            _realtimeIncidentFetchFrequency = realtimeIncidentRadius > 5000 ? (realtimeIncidentRadius - 1000) : (realtimeIncidentRadius - (realtimeIncidentRadius * 0.2f));
        }

        /// <summary>
        /// Points without a significant position are ignored. While _forceFetch is set, both
        /// fetches start and the point becomes both origins. Otherwise a kind is refetched only
        /// when the vehicle is more than its threshold from its origin and the device is connected;
        /// with 14000 m, a point 14001 m away refetches and one 14000 m away doesn't. Fetches
        /// aren't awaited, and the origin moves as soon as a fetch starts, not when it succeeds.
        /// </summary>
        void LocationUpdated(CurrentTrip currentTrip)
        {
            if (currentTrip?.SignificantCurrentPoint == null)
            {
                return;
            }

            if (_forceFetch)
            {
                Log.Debug("Forced Fetch");

                _forceFetch = false;
                FetchMotionAlerts(currentTrip).ContinueWith(AsyncHelper.LogContinuationExceptions);
                FetchRealtimeAlerts(currentTrip).ContinueWith(AsyncHelper.LogContinuationExceptions);
                _lastMotionAlertFetchCoordinates = new Tuple<double, double>(currentTrip.SignificantCurrentPoint.Latitude, currentTrip.SignificantCurrentPoint.Longitude);
                _lastRealtimeAlertFetchCoordinates = new Tuple<double, double>(currentTrip.SignificantCurrentPoint.Latitude, currentTrip.SignificantCurrentPoint.Longitude);
            }
            else
            {
                var distanceMotion = GeolocationHelper.GetDistanceInMeters(currentTrip.SignificantCurrentPoint.Latitude, currentTrip.SignificantCurrentPoint.Longitude, _lastMotionAlertFetchCoordinates.Item1, _lastMotionAlertFetchCoordinates.Item2);

                // Without a connection the origin is kept, so the fetch happens at the first
                // connected point past the threshold.
                if (distanceMotion > _motionAlertFetchFrequency && CrossConnectivity.Current.IsConnected)
                {
                    Log.Debug("Distance triggered motion alert fetch");
                    _lastMotionAlertFetchCoordinates = new Tuple<double, double>(currentTrip.SignificantCurrentPoint.Latitude, currentTrip.SignificantCurrentPoint.Longitude);
                    FetchMotionAlerts(currentTrip).ContinueWith(AsyncHelper.LogContinuationExceptions);
                }


                var distanceRealtime = GeolocationHelper.GetDistanceInMeters(currentTrip.SignificantCurrentPoint.Latitude, currentTrip.SignificantCurrentPoint.Longitude, _lastRealtimeAlertFetchCoordinates.Item1, _lastRealtimeAlertFetchCoordinates.Item2);

                if (distanceRealtime > _realtimeIncidentFetchFrequency && CrossConnectivity.Current.IsConnected)
                {
                    Log.Debug("Distance triggered realtime alert fetch");
                    _lastRealtimeAlertFetchCoordinates = new Tuple<double, double>(currentTrip.SignificantCurrentPoint.Latitude, currentTrip.SignificantCurrentPoint.Longitude);
                    FetchRealtimeAlerts(currentTrip).ContinueWith(AsyncHelper.LogContinuationExceptions);
                }
            }
        }

        /// <summary>
        /// Each fetch is followed by ProcessProximityAlerts, so starting both fetches together
        /// reconciles the geofences twice, once after each completes.
        /// </summary>
        async Task FetchRealtimeAlerts(CurrentTrip currentTrip)
        {
            await _alertService.FetchProximityAlerts(15, currentTrip, (int)AlertFilterClassification.Realtime);

            ProcessProximityAlerts();
        }

        async Task FetchMotionAlerts(CurrentTrip currentTrip)
        {
            await _alertService.FetchProximityAlerts(15, currentTrip, (int)AlertFilterClassification.Motion);

            ProcessProximityAlerts();
        }

        /// <summary>
        /// When the per-user setting doesn't exist it defaults to enabled and is saved as "True" so
        /// later sessions find it. An unparseable value leaves the flag false, since bool.TryParse
        /// sets its out argument to false on failure.
        /// </summary>
        private async Task GetAlertNotifSetting()
        {
            ApplicationUser user = await _coreServices.AuthenticationService.GetCurrentUser();
            AppSetting foregroundAlertNotifSetting = await _appSettingsService.GetUserSetting("ForegroundAlertNotifSetting", user.Username);

            if (foregroundAlertNotifSetting == null)
            {
                _foregroundAlertNotifEnabled = true;
                await _appSettingsService.SaveUserSetting("ForegroundAlertNotifSetting", _foregroundAlertNotifEnabled.ToString(), user.Username);
            }
            else
            {
                if (bool.TryParse(foregroundAlertNotifSetting.Value, out _foregroundAlertNotifEnabled) == false)
                {
                    Log.Debug("Alert Notification Setting Value Did Not Parse Successfully");
                }
            }
        }

        /// <summary>
        /// Tells the orchestrator whether an alert page is open, then asks it to bring this app
        /// forward for an alert. The flag only moves toward true here: it stays true if it already
        /// was, or becomes true when the orchestrator reports it brought the app forward.
        /// </summary>
        private async Task ForeGroundAppForDecisions()
        {
            var currentlyActiveAlertPageOpened = _uiRouter.CurrentAlert != null;
            _fullScreenNotificationOrchestrator.UpdateAlertsActiveState(currentlyActiveAlertPageOpened);
            var wasAppForgrounded = await _fullScreenNotificationOrchestrator.ForeGroundAppForDecisions(NotificationSource.Alert, _isAppInForeground);

            if (wasAppForgrounded || _isAppInForeground)
            {
                _isAppInForeground = true;
            }
        }

        /// <summary>
        /// Runs after every exit and when the driving mode page reports all alerts cleared. When
        /// ReturnTspAppToForeGround reports true, this app is marked as backgrounded, so the next
        /// entry shows a push notification regardless of the foreground setting.
        /// </summary>
        private async Task PutTspAppBackIntoForeground()
        {
            var currentlyActiveAlertPageOpened = _uiRouter.CurrentAlert != null;
            _fullScreenNotificationOrchestrator.UpdateAlertsActiveState(currentlyActiveAlertPageOpened);
            var tspAppWasForgrounded = await _fullScreenNotificationOrchestrator.ReturnTspAppToForeGround(NotificationSource.Alert, _isAppInForeground);

            if (tspAppWasForgrounded)
            {
                _isAppInForeground = false;
            }
        }
    }
}
