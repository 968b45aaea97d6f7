/*
 * Tracks a vehicle's approach through weigh station sites with geofences and turns each pass into
 * decisions, notifications, broadcasts and server posts. Starting driving mode registers one
 * bearing-aware geofence per synced site and starts a trip; a timer re-registers newly synced
 * sites for a limited time. Entering a site sets the current site and vehicle, shows the journey
 * UI, adds WIM, compliance, ICN and exit child geofences, and polls for a decision until a result
 * arrives, the ICN is passed or the site is left. The current site, vehicle, pass flags and
 * decision are shared by geofence callbacks, the decision continuation and app lifecycle handlers,
 * and ResetStationData clears them between sites.
 */
namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
  using Exceptions;
  using FreshMvvm;
  using Helpers;
  using Microsoft.AppCenter.Analytics;
  using Models;
  using IxvaNix.Bypass.Mobile.Core.Helpers;
  using IxvaNix.Bypass.Mobile.Core.Interfaces;
  using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
  using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
  using IxvaNix.Bypass.Mobile.Core.Models.Enums;
  using IxvaNix.Bypass.Mobile.Core.Routing;
  using IxvaNix.Common.Geofencing;
  using IxvaNix.Common.Geofencing.Geofences;
  using IxvaNix.Common.Geofencing.Guards;
  using Serilog;
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using Timer = Generic.Timer;
  using Vehicle = Models.Vehicle;
  using TripPoint = IxvaNix.Common.Geofencing.TripPoint;
  using Xamarin.Forms;
  using IxvaNix.Bypass.Mobile.Core.Models;

  /// <summary>
  /// One site journey is active at a time: _currentSite being non-null marks it, and every per-site
  /// flag and decision below belongs to that journey.
  /// </summary>
  public class SiteListenerService : ISiteListenerService
  {
    /// <summary>
    /// Static, so it is shared by every instance. The lifecycle handlers set it, and so do the
    /// orchestrator results in ForeGroundAppForDecisions and PutTspAppBackIntoForeground.
    /// </summary>
    private static bool IsAppInBackground;

    /// <summary>
    /// Radius for the WIM child geofence when the site gives no WimDistance.
    /// </summary>
    private const double DefaultWimDistance = 20;

    /// <summary>
    /// Radius for the compliance child geofence when the site gives no ComplianceDistance.
    /// </summary>
    private const double DefaultComplianceDistance = 20;

    /// <summary>
    /// Radius for the ICN child geofence; unlike WIM and compliance, no per-site value is
    /// consulted.
    /// </summary>
    private const double DefaultIcnDistance = 20;

    /// <summary>
    /// Radius of the exit geofence used when the site has no usable dynamic exit radius.
    /// </summary>
    private const double DefaultSiteExitDistance = 50;

    /// <summary>
    /// Added to SiteExitRadius for the second, larger exit circle, e.g. a radius of 100 becomes
    /// 150.
    /// </summary>
    private const double _exitBuffer = 50;

    /// <summary>
    /// Limits the registration timer to 10 re-registration passes; the tick counter is never reset,
    /// so once it reaches this cap no new timer is created for this instance.
    /// </summary>
    private const int _maxGeofenceRegistrationTimerTicks = 10;

    /// <summary>
    /// Null when no journey is active; set in OnSiteDetected and cleared by ResetStationData.
    /// </summary>
    private SiteSync _currentSite;

    private Vehicle _currentVehicle;

    /// <summary>
    /// Last rounded distance reported to listeners; null means nothing has been reported for this
    /// journey yet.
    /// </summary>
    private double? _milesRemaining;

    /// <summary>
    /// Pass flags make each child geofence act once per journey even if its callback fires again.
    /// </summary>
    private bool _icnPassed;

    private bool _wimPassed;

    private bool _complianceReached;

    /// <summary>
    /// Keeps StartDrivingMode from registering geofences and starting the trip twice.
    /// </summary>
    private bool _drivingModeStarted;

    /// <summary>
    /// Loaded from the user setting in GetSiteNotificationSettings; gates notifications while the
    /// app is in the foreground.
    /// </summary>
    private bool _foregroundSiteNotifsEnabled;

    private Timer _geofenceRegistrationTimer;

    /// <summary>
    /// Counts timer ticks across the instance's life; compared with
    /// _maxGeofenceRegistrationTimerTicks.
    /// </summary>
    private int _geofenceRegistrationTimerTicks;

    /// <summary>
    /// Last status derived from a decision; set to NoData on every exit callback.
    /// </summary>
    private WeighStationStatus _weighStationStatus;

    /// <summary>
    /// Id of the most recently detected site. OnBackground clears it, so on return to the
    /// foreground it is set only if a site was detected meanwhile.
    /// </summary>
    private string _siteDetectedInBackground;

    private IDecisionService _decisionService;
    private ICoreServices _coreServices;

    private IOfflineSyncManager<SiteSync> _syncManager;

    private IReliableMessageService _reliableMessageService;

    private IGeolocatorService _geolocatorService;

    private INotificationScheduler _notificationScheduler;

    private ILocalNotificationManager _localNotificationManager;

    private ICustomOsFeatures _customOsFeatures;

    private IDrivingModeRouter _uiRouter;

    private INtpService _ntpService;

    private IAppSettingsService _appSetingService;

    IAppLifeCycleService _appLifecycleService;

    private readonly INativeInteractionService _nativeInteractionService;

    /// <summary>
    /// Wait between a NoData decision answer and the next poll.
    /// </summary>
    private TimeSpan DecisionPollingIntervalDelay = TimeSpan.FromMilliseconds(750);

    /// <summary>
    /// Optional override; while null, CurrentGeofenceManager falls back to GeofenceManager.Current.
    /// </summary>
    private IxvaNix.Common.Geofencing.IGeofenceManager _geofenceManagerInstance = null;

    /// <summary>
    /// Holds IdFromSite values of sites already registered so timer passes only add new sites.
    /// </summary>
    private List<int> _registeredSiteIds = new List<int>();

    private IFullScreenNotificationOrchestratorService _fullScreenNotificationOrchestrator;

    private ITSPIntegrationService _tspIntegrationService;

    public event EventHandler GeofenceExit;

    /// <summary>
    /// Raises GeofenceExit; OnSiteExit calls it after the journey state is reset.
    /// </summary>
    protected virtual void GeofenceExited(EventArgs e)
    {
      this.GeofenceExit?.Invoke(this, e);
    }

    private IGeofenceManager CurrentGeofenceManager
    {
      get { return _geofenceManagerInstance ?? GeofenceManager.Current; }
      set { _geofenceManagerInstance = value; }
    }

    public SiteSync CurrentSite
    {
      get { return _currentSite; }
    }

    private IxvaNix.Bypass.Mobile.Core.Models.DecisionResult _decisionResult = IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.NoData;

    /// <summary>
    /// Stores the services and subscribes to significant point updates, app lifecycle changes and
    /// the driving mode page open and close messages, which run StartDrivingMode and
    /// StopDrivingMode synchronously on the sender's thread.
    /// </summary>
    public SiteListenerService(ICoreServices coreServices, IOfflineSyncManager<SiteSync> syncManager,
                               IDecisionService decisionService, IReliableMessageService reliableMessageService,
                               IGeolocatorService geolocatorService, INotificationScheduler notificationScheduler,
                               ILocalNotificationManager localNotificationManager, ICustomOsFeatures customOsFeatures,
                               IDrivingModeRouter uiRouter, INtpService ntpService, IAppSettingsService appSettingsService, IAppLifeCycleService appLifecycleService, IFullScreenNotificationOrchestratorService fullScreenNotificationOrchestrator, ITSPIntegrationService tspIntegrationService, INativeInteractionService nativeInteractionService)
    {
      this._decisionService = decisionService;
      _coreServices = coreServices;
      this._syncManager = syncManager;
      _reliableMessageService = reliableMessageService;
      _geolocatorService = geolocatorService;
      _geolocatorService.SignificantPointUpdated += this.OnSignificantPointUpdated;

      _notificationScheduler = notificationScheduler;
      _localNotificationManager = localNotificationManager;
      _customOsFeatures = customOsFeatures;

      _uiRouter = uiRouter;
      this._ntpService = ntpService;
      _appSetingService = appSettingsService;
      _appLifecycleService = appLifecycleService;
      this._fullScreenNotificationOrchestrator = fullScreenNotificationOrchestrator;

      _tspIntegrationService = tspIntegrationService;
      _nativeInteractionService = nativeInteractionService;

      _appLifecycleService.OnBackgrounded += OnBackground;
      _appLifecycleService.OnForegrounded += OnForeground;

      MessagingCenter.Subscribe<IDrivingModeRouter>(this, "DRIVING_MODE_PAGE_OPENED",
                                                    (sender) =>
                                                      {
                                                        AsyncHelper.RunSync(StartDrivingMode);
                                                      });
      MessagingCenter.Subscribe<IDrivingModeRouter>(this, "DRIVING_MODE_PAGE_CLOSED",
                                                    (sender) =>
                                                      {
                                                        AsyncHelper.RunSync(StopDrivingMode);
                                                      });
    }

    /// <summary>
    /// Removes the lifecycle handlers and MessagingCenter subscriptions added in the constructor.
    /// </summary>
    ~SiteListenerService()
    {
      _appLifecycleService.OnBackgrounded -= OnBackground;
      _appLifecycleService.OnForegrounded -= OnForeground;

      MessagingCenter.Unsubscribe<IDrivingModeRouter>(this, "DRIVING_MODE_PAGE_OPENED");
      MessagingCenter.Unsubscribe<IDrivingModeRouter>(this, "DRIVING_MODE_PAGE_CLOSED");
    }

    /// <summary>
    /// Only the first call after a stop does work. It registers all sites with the id list cleared,
    /// so every site is registered again, starts the trip, loads the foreground notification
    /// setting, then starts the re-registration timer.
    /// </summary>
    public async Task StartDrivingMode()
    {
      Serilog.Log.Debug("Start driving mode called driver mode started: {_drivingModeStarted}", _drivingModeStarted);

      if (!_drivingModeStarted) /* If driving mode already started it means sites are already registered*/
      {
        await RegisterSiteGeofences(true);
        await _geolocatorService.StartTripAsync();
        await GetSiteNotificationSettings();
        InitRegisterGeofencesTimer();
      }

      _drivingModeStarted = true;
    }

    /// <summary>
    /// Stops the trip only; site geofences stay registered and the registration timer is left
    /// running.
    /// </summary>
    public async Task StopDrivingMode()
    {
      Serilog.Log.Debug("Stop driving mode called");
      await _geolocatorService.StopTripAsync();
      _drivingModeStarted = false;
    }

    public IxvaNix.Bypass.Mobile.Core.Models.DecisionResult GetDecisionResult()
    {
      return _decisionResult;
    }

    /// <summary>
    /// Clearing the pending id here means OnForeground only rechecks sites detected while the app
    /// was in the background.
    /// </summary>
    public void OnBackground()
    {
      IsAppInBackground = true;
      _siteDetectedInBackground = null;
    }

    /// <summary>
    /// If a site was detected while in the background, the current trip point is checked once
    /// against that site's trigger, and OnSiteDetected runs again only if the vehicle is still
    /// inside.
    /// </summary>
    public void OnForeground()
    {
      IsAppInBackground = false;

      if (_siteDetectedInBackground != null)
      {
        AsyncHelper.FireAndForget(async () =>
                                    {
                                      var site = await _syncManager.GetAsync(_siteDetectedInBackground);
                                      var siteTrigger = CreateSiteTrigger(site);
                                      // Null when no trip is running, in which case the recheck is
                                      // skipped.
                                      var currentPoint = _geolocatorService.CurrentTrip?.ToCurrentGeofenceTripPoint();

                                      if (currentPoint != null && CurrentGeofenceManager.RunOneTimeCheck(currentPoint, siteTrigger))
                                      {
                                        await OnSiteDetected(_siteDetectedInBackground, currentPoint).ContinueWith(AsyncHelper.LogContinuationExceptions);
                                      }
                                    });
      }
    }

    /// <summary>
    /// Adds a geofence for every synced site whose IdFromSite is not yet in the list. Each geofence
    /// is keyed by site.Id, which is the id OnSiteDetected later receives and looks up, and gets
    /// both the enter and exit callbacks.
    /// </summary>
    private async Task RegisterSiteGeofences(bool clearRegisteredSites = false)
    {
      if (clearRegisteredSites)
      {
        _registeredSiteIds.Clear();
      }

      var sites = await _syncManager.GetAsync(false);

      int sitesRegisteredCount = 0;

      foreach (var site in sites)
      {
        if (!_registeredSiteIds.Contains(site.IdFromSite))
        {
          var siteTrigger = CreateSiteTrigger(site);
          CurrentGeofenceManager.RegisterGeofence(site.Id, siteTrigger, false, SiteEnterCallback, SiteExitCallback);
          _registeredSiteIds.Add(site.IdFromSite);
          sitesRegisteredCount++;
        }
      }

      Log.Debug("Just registered geofences for {siteSyncCount} sites", sitesRegisteredCount);
    }

    /// <summary>
    /// No-op when a timer already exists or the tick cap has been reached; errors are logged rather
    /// than thrown to StartDrivingMode.
    /// </summary>
    private void InitRegisterGeofencesTimer()
    {
      try
      {
        if (_geofenceRegistrationTimer != null || _geofenceRegistrationTimerTicks >= _maxGeofenceRegistrationTimerTicks)
        {
          return;
        }

        var registerGeofencesDurationMilliSecs = 10 * 1000;
        registerGeofencesDurationMilliSecs = 60 * 1000;
        // The same 60-second value is used as both the first delay and the period.
        _geofenceRegistrationTimer = new Generic.Timer(RegisterSiteGeofencesOnTick, null, registerGeofencesDurationMilliSecs, registerGeofencesDurationMilliSecs);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error initializing geofence registration timer");
      }
    }

    /// <summary>
    /// Disposes the timer and clears the field so a later InitRegisterGeofencesTimer check sees it
    /// as gone.
    /// </summary>
    private void DestroyRegisterGeofencesTimer()
    {
      try
      {
        if (_geofenceRegistrationTimer == null)
        {
          return;
        }

        _geofenceRegistrationTimer.Dispose();
        _geofenceRegistrationTimer = null;
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error destroying geofence registration timer");
      }
    }

    /// <summary>
    /// The counter is incremented before the check, so ticks 1 to 10 re-register without clearing
    /// the list and tick 11 disposes the timer; at a 60-second period that is passes at minutes 1
    /// to 10 and disposal at minute 11.
    /// </summary>
    private async Task RegisterSiteGeofencesOnTick(object state)
    {
      try
      {
        _geofenceRegistrationTimerTicks++;

        if (_geofenceRegistrationTimerTicks <= _maxGeofenceRegistrationTimerTicks)
        {
          await RegisterSiteGeofences();
        }
        else
        {
          DestroyRegisterGeofencesTimer();
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error registering geofences on tick");
      }
    }

    /// <summary>
    /// args.Id is the site-level geofence id, i.e. site.Id; failures of the detection task are only
    /// logged.
    /// </summary>
    private void SiteEnterCallback(object source, TriggerEventArgs args)
    {
      OnSiteDetected(args.Id, args.TriggeredBy).ContinueWith(AsyncHelper.LogContinuationExceptions);
    }

    /// <summary>
    /// Resets the status before OnSiteExit, which does nothing further when no journey is active,
    /// so a second exit callback for the same site is harmless.
    /// </summary>
    private void SiteExitCallback(object source, TriggerEventArgs args)
    {
      _weighStationStatus = WeighStationStatus.NoData;
      OnSiteExit(args);
    }

    /// <summary>
    /// Child geofences use the site id plus a suffix (_w, _c, _i, _e) so OnSiteExit can remove them
    /// by id. WIM is added only for WIM sites and compliance for every type except ICNOnly, while
    /// ICN is always added; the nullable coordinate casts require those coordinates to be set when
    /// their branch runs.
    /// </summary>
    private void RegisterChildGeofences(SiteSync site)
    {
      if (site.WimSite)
      {
        var wimTrigger = new Circle(site.WimDistance ?? DefaultWimDistance, (double)site.WimLatitude, (double)site.WimLongitude, new SpeedGuard(5));
        CurrentGeofenceManager.RegisterGeofence(site.Id + "_w", wimTrigger, true, OnWimEnter);
      }

      if (site.ComplianceType != ComplianceType.ICNOnly)
      {
        var complianceTrigger = new Circle(site.ComplianceDistance ?? DefaultComplianceDistance, (double)site.ComplianceLatitude, (double)site.ComplianceLongitude, new SpeedGuard(5));
        CurrentGeofenceManager.RegisterGeofence(site.Id + "_c", complianceTrigger, true, OnComplianceEnter);
      }

      var icnTrigger = new Circle(DefaultIcnDistance, (double)site.IcnLatitude, (double)site.IcnLongitude, new SpeedGuard(5));
      CurrentGeofenceManager.RegisterGeofence(site.Id + "_i", icnTrigger, true, OnIcnEnter);

      RegisterSiteExit(site);
    }

    /// <summary>
    /// Runs once per journey: the flag blocks repeats and the geofence removes itself before the
    /// event is posted.
    /// </summary>
    private void OnWimEnter(object source, TriggerEventArgs args)
    {
      if (!_wimPassed)
      {
        Log.Debug("Entered WIM with Name: {SiteName} Id: {SiteId}", _currentSite.SiteName, _currentSite.Id);

        _wimPassed = true;
        CurrentGeofenceManager.UnregisterGeofence(args.Id);
        ProcessGeolocationEvent(GeolocationEventType.WIMEnter, args.TriggeredBy.ToCoreTripPoint());
      }
    }

    /// <summary>
    /// Same once-only pattern as WIM, for the compliance point.
    /// </summary>
    private void OnComplianceEnter(object source, TriggerEventArgs args)
    {
      if (!_complianceReached)
      {
        Log.Debug("Entered Compliance with Name: {SiteName} Id: {SiteId}", _currentSite.SiteName, _currentSite.Id);

        _complianceReached = true;
        CurrentGeofenceManager.UnregisterGeofence(args.Id);
        ProcessGeolocationEvent(GeolocationEventType.ComplianceEnter, args.TriggeredBy.ToCoreTripPoint());
      }
    }

    /// <summary>
    /// Passing the ICN also marks WIM as passed, so a later WIM entry is ignored. If no decision
    /// has arrived, the fallback is Tag for an RFID site with an RFID vehicle and NoDecision
    /// otherwise. Setting _icnPassed also stops the NoData polling loop in HandleDecisionResult.
    /// </summary>
    private void OnIcnEnter(object source, TriggerEventArgs args)
    {
      if (!_icnPassed)
      {
        Log.Debug("Entered ICN with Name: {SiteName} Id: {SiteId} IsRFID: {IsRFID} DecisionResult: {DecisionResult}", _currentSite.SiteName, _currentSite.Id, _currentSite.IsRfid, _decisionResult);

        _icnPassed = true;
        CurrentGeofenceManager.UnregisterGeofence(args.Id);
        _wimPassed = true;

        if (_decisionResult == IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.NoData && _currentSite.IsRfid && _currentVehicle.DeviceType == DeviceType.RFID)
        {
          _decisionResult = IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.Tag;
        }
        else if (_decisionResult == IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.NoData)
        {
          _decisionResult = IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.NoDecision;
        }

        // Fail is skipped here because HandleDecisionResult already sent its own notification when
        // it received Fail.
        if (DetermineShouldShowNotification())
        {
          if (_decisionResult != IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.Fail)
          {
            SendBypassDecisionNotification(true);
          }
        }

        // Sent for every ICN pass, whether or not a notification was allowed.
        MessagingCenter.Send<ISiteListenerService, IxvaNix.Bypass.Mobile.Core.Models.DecisionResult>(this, "Messages.Station.Decision", _decisionResult);

        ProcessGeolocationEvent(GeolocationEventType.ICNEnter, args.TriggeredBy.ToCoreTripPoint());
      }
    }

    /// <summary>
    /// Requests a decision for the current vehicle and site. Its continuation reads the exception
    /// so a faulted request does not surface as unobserved, then hands the task to
    /// HandleDecisionResult; nothing awaits the resulting task.
    /// </summary>
    private void PollForDecision()
    {
      _decisionService.GetDecision(_currentVehicle.LicensePlate, _currentVehicle.BaseState,
                                   _currentVehicle.Vin, _currentSite.IdFromSite.ToString()).
                       ContinueWith(t =>
                                      {
                                        var _ = t.Exception; //just don't want this exception to break the app
                                        return HandleDecisionResult(t);
                                      });
    }

    /// <summary>
    /// Reports one journey event. It requires _currentSite and _currentVehicle to be set, because
    /// both are read directly. The analytics properties carry the site's ramp entrance and radius
    /// rather than the trigger point; the trigger point goes only into the posted geolocation.
    /// </summary>
    private void ProcessGeolocationEvent(GeolocationEventType eventType, Models.TripPoint point)
    {
      Log.Verbose(
        "Processing geolocation event for {eventType} at {@point} with current decision {decisionResult} and current site {@currentSite}",
        eventType, point, _decisionResult, _currentSite);

      var properties = new Dictionary<string, string>(AppCenterManager.Current.Properties)
                         {
                           {AppConstants.Settings.Vin, _currentVehicle.Vin},
                           {"EventDateTime", DateTime.UtcNow.ToString()},
                           {"GeoFenceId", _currentSite.Id},
                           {"Name", _currentSite.SiteName},
                           {"Category", _currentSite.AlertTypeCategory},
                           {"SiteType", eventType.ToString()},
                           {"Radius", _currentSite.SiteDistance.ToString()},
                           {"Latitude", _currentSite.RampEntranceLatitude.ToString()},
                           {"Longitude", _currentSite.RampEntranceLongitude.ToString()},
                           {"Decision", _decisionResult.ToString()},
                         };

      if (eventType == GeolocationEventType.SiteEnter)
      {
        // On site entry an NTP refresh is started without waiting; the timestamp below blocks on
        // its own call for the point's time.
        AsyncHelper.FireAndForget(() => _ntpService.GetNtpTime(true, DateTimeOffset.Now));
      }

      var geoLocationVehicle =
        new GeolocationVehicle
          {
            EventType = eventType,
            EventLocalDeviceTimestamp = new DateTimeOffset(point.Timestamp),
            NtpTimestamp = AsyncHelper.RunSync(() => _ntpService.GetNtpTime(false, new DateTimeOffset(point.Timestamp))),
            LicensePlateNumber = _currentVehicle.LicensePlate,
            LicensePlateState = _currentVehicle.BaseState,
            Vin = _currentVehicle.Vin,
            SiteId = _currentSite.IdFromSite,

            WIMTimeout = _currentSite.WIMTimeout,

            Geolocation = new Geolocation { Latitude = point.Latitude, Longitude = point.Longitude }
          };

      Task postLocationTask;

      // An ICN pass also broadcasts the decision, tracks Site_Decision and posts the geolocation
      // together with the decision; other events post the geolocation alone.
      if (eventType == GeolocationEventType.ICNEnter)
      {
        _nativeInteractionService.BroadcastEvent(new BroadcastEvent
        {
          Id = _currentSite.Id,
          Name = _currentSite.SiteName,
          Priority = Models.Priority.Critical,
          AlertType = BroadcastClassification.Site,
          AlertTypeCategory = "Messages.Station.Decision",
          AlertData = _decisionResult.ToString(),
          EnterOrExit = IsEnterOrExit.None
        });

        Analytics.TrackEvent("Site_Decision", properties);
        postLocationTask = _reliableMessageService.PostGeolocation(geoLocationVehicle, _decisionResult);
      }
      else
      {
        postLocationTask = _reliableMessageService.PostGeolocation(geoLocationVehicle);
      }

      // Every event is also broadcast as an enter or exit activity, with SiteExit as the only exit
      // type.
      _nativeInteractionService.BroadcastEvent(new BroadcastEvent
      {
        Id = _currentSite.Id,
        Name = _currentSite.SiteName,
        Priority = Models.Priority.Critical,
        AlertType = BroadcastClassification.Site,
        AlertTypeCategory = eventType.ToString(),
        EnterOrExit = eventType == GeolocationEventType.SiteExit ? IsEnterOrExit.IsExit : IsEnterOrExit.IsEnter
      });

      Analytics.TrackEvent("Site_Activity", properties);

      // Post failures are only logged; the method returns before the post completes.
      postLocationTask.ContinueWith(AsyncHelper.LogContinuationExceptions);
    }

    /// <summary>
    /// Clears only per-journey state; _weighStationStatus, _drivingModeStarted and the registered
    /// site ids are left as they are.
    /// </summary>
    private void ResetStationData()
    {
      _currentSite = null;
      _currentVehicle = null;
      _milesRemaining = null;
      _icnPassed = _wimPassed = _complianceReached = false;
      _decisionResult = IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.NoData;
      _siteDetectedInBackground = null;
    }

    /// <summary>
    /// Runs on each significant trip point and reports the straight-line distance to the ramp
    /// entrance while a journey is active.
    /// </summary>
    private void CheckMilesRemaining()
    {
      var point = _geolocatorService.CurrentTrip?.SignificantCurrentPoint;

      if (point != null && _currentSite != null)
      {
        double distance = GeolocationHelper.GetDistanceInMiles(point.Latitude, point.Longitude,
                                                               _currentSite.RampEntranceLatitude, _currentSite.RampEntranceLongitude);

        // report miles remaining at 0.1 interval
        var currentMiles = Math.Round(distance, 1);

        // A null last value compares unequal, so the first distance is always reported. Later
        // values are reported only when the rounded value changes, e.g. 1.24 reports 1.2, 1.18 is
        // skipped and 1.14 reports 1.1. Once 0 has been reported, updates stop until
        // ResetStationData sets null.
        if (_milesRemaining != currentMiles && _milesRemaining != 0)
        {
          _milesRemaining = currentMiles;
          MessagingCenter.Send<ISiteListenerService, double>(this, "Messages.Station.MilesRemaining.Updated", _milesRemaining ?? 0);

          _nativeInteractionService.BroadcastEvent(new BroadcastEvent
          {
            Id = _currentSite?.Id,
            Name = _currentSite?.SiteName,
            Priority = Models.Priority.Critical,
            AlertType = BroadcastClassification.Site,
            AlertTypeCategory = "Messages.Station.MilesRemaining.Updated",
            AlertData = _milesRemaining?.ToString() ?? "0",
            EnterOrExit = IsEnterOrExit.None
          });
        }
      }
    }

    /// <summary>
    /// Does nothing for an id with no synced site. With no active journey it starts one; with a
    /// journey already active it only recomputes ShouldShow on the loaded site, so a second site
    /// cannot replace the current one.
    /// </summary>
    public async Task OnSiteDetected(string currentSiteId, TripPoint triggeredBy)
    {
      Log.Warning("Entered with siteId: {currentSiteId}", currentSiteId);
      var currentSite = await _syncManager.GetAsync(currentSiteId);
      if (currentSite != null)
      {
        Log.Debug("Entered with Name: {SiteName} Id: {SiteId}. Existing current site is {currentSiteName}({currentSiteId})", currentSite.SiteName, currentSite.Id,
        _currentSite?.SiteName ?? "Null", _currentSite?.Id ?? "Null");

        if (_currentSite == null)
        {
          // Tries to bring the app forward first, which may set IsAppInBackground to false before
          // the notification check below.
          await ForeGroundAppForDecisions();

          // Same rule as DetermineShouldShowNotification: always notify in the background, and in
          // the foreground only when the setting is on.
          if ((!IsAppInBackground && _foregroundSiteNotifsEnabled) || IsAppInBackground)
          {
            string foregroundAlert = "Approaching Station: " + currentSite.SiteName;
            string backgroundAlert = "You have entered a weigh station";
            await _localNotificationManager.CreateApproachingWeighStationNotification(foregroundAlert, backgroundAlert);
          }

          currentSite.ShouldShow = DetermineShouldShow(currentSite);

          // The reset must come before the assignments below, because it nulls the site and
          // vehicle; the UI, event post, child geofences and polling all read them.
          ResetStationData();
          _currentSite = currentSite;
          _currentVehicle = await _coreServices.VehicleService.GetAssigned();

          //Launch UI here
          await _uiRouter.PresentSiteJourneyInterface(currentSite);

          ProcessGeolocationEvent(GeolocationEventType.SiteEnter, triggeredBy.ToCoreTripPoint());
          TrackEvent("Site Entered", triggeredBy, null);
          RegisterChildGeofences(currentSite);

          PollForDecision();
        }
        else
        {
          Serilog.Log.Debug("site listener service push notif called");
          currentSite.ShouldShow = DetermineShouldShow(currentSite);
        }
        // Recorded on every detection so OnForeground can recheck it after a background spell.
        _siteDetectedInBackground = currentSite.Id;
      }
    }

    /// <summary>
    /// Does nothing without an active journey. The id is captured before the reset because the
    /// geofence ids, event and message need it, and the exit event is posted before the reset
    /// because ProcessGeolocationEvent reads the site and vehicle.
    /// </summary>
    private void OnSiteExit(TriggerEventArgs args)
    {
      if (_currentSite != null)
      {
        var id = _currentSite.Id;

        Log.Debug("Entered with Name: {SiteName} Id: {SiteId}", _currentSite.SiteName, id);
        TrackEvent("Site Exited", args.TriggeredBy, null);

        _uiRouter.DismissSiteJourneyInterface(_currentSite).ContinueWith(AsyncHelper.LogContinuationExceptions);

        ProcessGeolocationEvent(GeolocationEventType.SiteExit, args.TriggeredBy.ToCoreTripPoint());

        // All four child ids are removed whether or not each was registered for this site.
        CurrentGeofenceManager.UnregisterGeofence(id + "_w");
        CurrentGeofenceManager.UnregisterGeofence(id + "_c");
        CurrentGeofenceManager.UnregisterGeofence(id + "_i");
        CurrentGeofenceManager.UnregisterGeofence(id + "_e");

        ResetStationData();
        GeofenceExited(args);
        MessagingCenter.Send<ISiteListenerService, string>(this, "SITE_GEOFENCE_EXIT", id);
        PutTspAppBackIntoForeground();
      }
    }

    /// <summary>
    /// Blocks on the assigned vehicle and the global setting. Returns true unless the site is RFID
    /// and the vehicle's device is RFID; even then the setting can force true. A missing vehicle
    /// gives a null device type, which counts as not RFID. Example: RFID site, RFID vehicle,
    /// setting "False" gives false.
    /// </summary>
    private bool DetermineShouldShow(Models.SiteSync site)
    {
      var deviceType = AsyncHelper.RunSync(() => _coreServices.VehicleService.GetAssigned())?.DeviceType;

      var incabSetting = AsyncHelper.RunSync(() => _coreServices.AppSettingsService.GetGlobalSetting("ShowTransponderDecisionsMode"))?.Value;
      var incabBool = false;

      if (incabSetting != null)
      {
        bool.TryParse(incabSetting, out incabBool);
      }

      return (site.IsRfid == false || deviceType != DeviceType.RFID) || incabBool;
    }

    /// <summary>
    /// For the EROAD provider no _e geofence is added, so the journey ends only through the
    /// site-level exit callback.
    /// </summary>
    private void RegisterSiteExit(SiteSync site)
    {
      if (_tspIntegrationService.Provider == Models.Enums.TelematicsProvider.EROAD)
        return;

      // Dynamic exit is two-stage. Reaching the exit radius swaps in a circle 50 larger whose only
      // handler is the exit callback, so the journey ends on leaving the larger circle.
      if (site.SiteExitType == SiteExitType.Dynamic && site.SiteExitRadius != 0)
      {
        var siteExitTrigger = new Circle(site.SiteExitRadius, site.SiteExitLatitude, site.SiteExitLongitude, new SpeedGuard(5));

        CurrentGeofenceManager.RegisterGeofence(site.Id + "_e", siteExitTrigger, true, (obj, args) =>
        {
          var siteExitTrigger = new Circle(site.SiteExitRadius + _exitBuffer, site.SiteExitLatitude, site.SiteExitLongitude, new SpeedGuard(5));
          CurrentGeofenceManager.UnregisterGeofence(site.Id + "_e");
          CurrentGeofenceManager.RegisterGeofence(site.Id + "_e", siteExitTrigger, true, null, SiteExitCallback);
        });
      }
      else
      {
        // Otherwise SiteExitCallback goes in the position the other child geofences use for their
        // enter handler, so the journey ends on reaching within 50 of the exit point.
        var siteExitTrigger = new Circle(DefaultSiteExitDistance, site.SiteExitLatitude, site.SiteExitLongitude, new SpeedGuard(5));
        CurrentGeofenceManager.RegisterGeofence(site.Id + "_e", siteExitTrigger, true, SiteExitCallback);
      }
    }

    private void OnSignificantPointUpdated(CurrentTrip currentTrip)
    {
      CheckMilesRemaining();
    }

    /// <summary>
    /// A faulted request throws on Result and is caught, and a null decision is also treated as
    /// NoData, so both are retried like a NoData answer.
    /// </summary>
    private async Task HandleDecisionResult(Task<Decision> arg1)
    {
      IxvaNix.Bypass.Mobile.Core.Models.DecisionResult decision = IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.NoData;
      try
      {

        var r = arg1.Result;
        if (r is not null)
        {
          decision = arg1.Result.Result;
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Error getting decision result");
      }
      Log.Verbose("Decision Result: {result}", decision);

      // Fail is stored and broadcast at once; the notification, the saved decision and the status
      // update happen only when notifications are allowed.
      if (decision == IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.Fail)
      {
        Log.Debug("Decision Result: {result}", decision);
        _decisionResult = decision;

        MessagingCenter.Send<ISiteListenerService, IxvaNix.Bypass.Mobile.Core.Models.DecisionResult>(this, "Messages.Station.Decision", _decisionResult);

        if ((!IsAppInBackground && _foregroundSiteNotifsEnabled)||IsAppInBackground)
        {
          await _localNotificationManager.CreateFollowSignsNotification("FOLLOW ROAD SIGNS", "Bypass decision was follow road signs.");
          await SaveLastDecision(WeighStationStatus.FollowRoadSigns, "FOLLOW", "STATION ROAD SIGNS", "NONE");
          _weighStationStatus = WeighStationStatus.FollowRoadSigns;
        }
      }
      else if (decision == IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.NoData && !_icnPassed && _currentSite != null)
      {
        // Keeps polling every 750 ms until a real result arrives, the ICN is passed or the site is
        // exited.
        await Task.Delay(DecisionPollingIntervalDelay);

        PollForDecision();
      }
      // A NoData poll that arrives after the ICN (which set the fallback) or after the exit (no
      // site) changes nothing.
      else if (decision != IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.NoData)
      {
        Log.Debug("Decision Result: {result}", decision);
        _decisionResult = decision;

        // Other results are stored and saved without a notification; OnIcnEnter notifies later
        // using the stored value.
        SendBypassDecisionNotification(false);
      }
    }

    /// <summary>
    /// Maps _decisionResult to a status, description, instruction and optional reason, notifies
    /// only when asked, and always saves the result. Any unmatched value, such as Fail, saves
    /// NoData with empty strings.
    /// </summary>
    private async void SendBypassDecisionNotification(bool sendNotification = true)
    {
      WeighStationStatus status = WeighStationStatus.NoData;
      var newDecisionInstruction = "";
      var newDecisionDescription = "";
      string? newDecisionReason = null;

      if (_decisionResult == IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.NoData && _currentSite.IsRfid && _currentVehicle.DeviceType == DeviceType.RFID)
      {
        //Follow tranponder notification

        if (sendNotification)
          await _localNotificationManager.CreateFollowTransponderNotification("FOLLOW TRANSPONDER", "Bypass Decision is follow transponder.");

        status = WeighStationStatus.FollowTransponder;
        newDecisionDescription = "FOLLOW";
        newDecisionInstruction = "IN-CAB TRANSPONDER";

        _weighStationStatus = WeighStationStatus.FollowTransponder;
      }
      else if (_decisionResult == IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.NoData)
      {
        // Follow notification
        if (sendNotification)
          await _localNotificationManager.CreateFollowSignsNotification("FOLLOW ROAD SIGNS", "Bypass decision was follow road signs.");

        status = WeighStationStatus.FollowRoadSigns;
        newDecisionDescription = "FOLLOW";
        newDecisionInstruction = "STATION ROAD SIGNS";

        _weighStationStatus = WeighStationStatus.FollowRoadSigns;
      }
      else if (_decisionResult == IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.Tolerance || _decisionResult == IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.NoDecision)
      {
        if (sendNotification)
          await _localNotificationManager.CreateFollowSignsNotification("FOLLOW ROAD SIGNS", "Bypass decision was follow road signs.");
        // Tolerance and NoDecision save FollowNoConnection with a reason, while the field below
        // records FollowRoadSigns.
        status = WeighStationStatus.FollowNoConnection;
        newDecisionDescription = "FOLLOW";
        newDecisionInstruction = "STATION ROAD SIGNS";
        newDecisionReason = "NO DECISION";
        _weighStationStatus = WeighStationStatus.FollowRoadSigns;
      }
      else if (_decisionResult == IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.Green)
      {
        if (sendNotification)
          await _localNotificationManager.CreateBypassNotification("BYPASS WEIGH STATION", "You are free to bypass the weigh station.");

        status = WeighStationStatus.Bypass;
        newDecisionDescription = "BYPASS";
        newDecisionInstruction = "OK TO KEEP DRIVING";

        _weighStationStatus = WeighStationStatus.Bypass;
      }
      else if (_decisionResult == IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.Tag)
      {
        if (sendNotification)
          await _localNotificationManager.CreateFollowTransponderNotification("FOLLOW TRANSPONDER", "Bypass Decision is follow transponder.");

        status = WeighStationStatus.FollowTransponder;
        newDecisionDescription = "FOLLOW";
        newDecisionInstruction = "IN-CAB TRANSPONDER";

        _weighStationStatus = WeighStationStatus.FollowTransponder;
      }
      else if (_decisionResult == IxvaNix.Bypass.Mobile.Core.Models.DecisionResult.Caution)
      {
        if (sendNotification)
          await _localNotificationManager.CreatePullInNotification("PULL IN TO STATION", "Please pull into the weigh station.");

        status = WeighStationStatus.PullIn;
        newDecisionDescription = "PULL IN";
        newDecisionInstruction = "ENTER WEIGH STATION";

        _weighStationStatus = WeighStationStatus.PullIn;
      }

      await SaveLastDecision(status, newDecisionDescription, newDecisionInstruction, newDecisionReason);
    }

    /// <summary>
    /// Saves six user settings under the current username, or "Unknown" without a user.
    /// LastSiteName is read at save time, so it is null if the journey was already reset.
    /// </summary>
    private async Task SaveLastDecision(WeighStationStatus status, string currentDescription, string currentInstruction, string? currentReason)
    {
      var currentUser = await _coreServices.AuthenticationService.GetCurrentUser();

      string currentUsername = currentUser == null ? "Unknown" : currentUser.Username;

      await _coreServices.AppSettingsService.SaveUserSetting("LastDecisionDate", DateTime.Now.ToString(), currentUsername);
      await _coreServices.AppSettingsService.SaveUserSetting("LastWeighStationStatus", ((int)status).ToString(), currentUsername);
      await _coreServices.AppSettingsService.SaveUserSetting("LastDecisionDescription", currentDescription, currentUsername);
      await _coreServices.AppSettingsService.SaveUserSetting("LastDecisionInstruction", currentInstruction, currentUsername);
      await _coreServices.AppSettingsService.SaveUserSetting("LastDecisionReason", currentReason, currentUsername);
      await _coreServices.AppSettingsService.SaveUserSetting("LastSiteName", _currentSite?.SiteName, currentUsername);

      TrackEvent("Decision Saved", null, status);
    }

    /// <summary>
    /// Equivalent to IsAppInBackground || _foregroundSiteNotifsEnabled.
    /// </summary>
    private bool DetermineShouldShowNotification()
    {
      return (!IsAppInBackground && _foregroundSiteNotifsEnabled) || IsAppInBackground;
    }

    /// <summary>
    /// Converts DirectionOfTravel to a bearing and builds a circle at the ramp entrance with radius
    /// SiteDistance. Registration and the OnForeground recheck both use it, so the two tests use
    /// the same shape.
    /// </summary>
    IxvaNix.Common.Geofencing.Geofences.GeolocationTrigger CreateSiteTrigger(SiteSync? site)
    {
      var bearing = GeolocationHelper.GetBearingFromDirection(site.DirectionOfTravel);
      return new CircleWithBearing(site.RampEntranceLatitude, site.RampEntranceLongitude, bearing, site.SiteDistance, 45, new SpeedGuard(5));
    }

    /// <summary>
    /// Requires a current user. A missing setting defaults to enabled and is saved as "True"; an
    /// unparsable value leaves notifications disabled, because bool.TryParse sets its output to
    /// false on failure.
    /// </summary>
    private async Task GetSiteNotificationSettings()
    {
      var currentUser = await _coreServices.AuthenticationService.GetCurrentUser();

      var fgnotifsetting = await _appSetingService.GetUserSetting("ForegroundSiteNotifSetting", currentUser.Username);

      if (fgnotifsetting == null)
      {
        _foregroundSiteNotifsEnabled = true;

        await _appSetingService.SaveUserSetting("ForegroundSiteNotifSetting", _foregroundSiteNotifsEnabled.ToString(), currentUser.Username);
      }
      else if (bool.TryParse(fgnotifsetting.Value, out this._foregroundSiteNotifsEnabled) == false)
      {
        Serilog.Log.Debug("Site Notification Setting Did Not Parse Successfully");
      }
    }

    /// <summary>
    /// Tells the orchestrator whether an alert is showing, then asks it to bring the app forward; a
    /// true result marks the app as in the foreground.
    /// </summary>
    private async Task ForeGroundAppForDecisions()
    {
      bool currentAlertStatus = _uiRouter.CurrentAlert != null ? true : false;

      this._fullScreenNotificationOrchestrator.UpdateAlertsActiveState(currentAlertStatus);
      var value = await _fullScreenNotificationOrchestrator.ForeGroundAppForDecisions(NotificationSource.FoundByTelematicsProviderHarness, !IsAppInBackground);

      if (value)
      {
        IsAppInBackground = false;
      }
    }

    /// <summary>
    /// The reverse of ForeGroundAppForDecisions, run after a site exit; a true result marks the app
    /// as in the background.
    /// </summary>
    private async Task PutTspAppBackIntoForeground()
    {
      bool currentAlertStatus = _uiRouter.CurrentAlert != null ? true : false;
      this._fullScreenNotificationOrchestrator.UpdateAlertsActiveState(currentAlertStatus);
      var value = await _fullScreenNotificationOrchestrator.ReturnTspAppToForeGround(NotificationSource.FoundByTelematicsProviderHarness, !IsAppInBackground);

      if (value)
      {
        IsAppInBackground = true;
      }

    }

    /// <summary>
    /// Adds whichever of vehicle, site, trigger point and status are present and leaves out any
    /// that are null, so it works before, during and after a journey; errors are logged and not
    /// thrown.
    /// </summary>
    private void TrackEvent(string eventName, TripPoint? triggerPoint, WeighStationStatus? weighStationStatus)
    {
      try
      {
        var properties = new Dictionary<string, string>(AppCenterManager.Current.Properties)
                           {
                             {"EventDateTime", DateTime.UtcNow.ToString()},
                           };

        if (_currentVehicle != null)
        {
          properties[AppConstants.Settings.Vin] = _currentVehicle.Vin;
        }

        if (_currentSite != null)
        {
          properties["SiteId"] = _currentSite.Id;
          properties["SiteName"] = _currentSite.SiteName;
          properties["SiteCategory"] = _currentSite.AlertTypeCategory;
        }

        if (triggerPoint != null)
        {
          properties["TriggerLat"] = triggerPoint.Latitude.ToString();
          properties["TriggerLon"] = triggerPoint.Longitude.ToString();
          properties["TriggerBearing"] = triggerPoint.Bearing.ToString();
          properties["TriggerSpeed"] = triggerPoint.Speed.ToString();
        }

        if (weighStationStatus != null)
        {
          properties["Decision"] = weighStationStatus.ToString();
        }

        Analytics.TrackEvent(eventName, properties);
      }
      catch (Exception e)
      {
        Log.Error(e, "An error occurred Tracking event");
      }
    }
  }
}
