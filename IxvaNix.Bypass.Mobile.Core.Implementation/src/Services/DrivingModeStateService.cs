/*
 * Tracks the active site and safety alerts for driving mode, picks the one to show, builds its
 * display model and publishes it. Queue and dismiss requests go into a work queue.
 * ProcessQueuesAsync drains that queue into _alerts, recomputes the highest-priority alert and,
 * only when the choice changes, rebuilds the display models and sends MessagingCenter
 * notifications. SetDrivingMode resets that state, subscribes to station listener messages, loads
 * per-category settings and starts the broadcast and heartbeat timers; disabling unsubscribes and
 * disposes them. The timer callbacks and the station handlers read and change the same fields as
 * the queue path (_currentAlert, _currentDecision and the two display models).
 */
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Validators;
using FluentValidation;
using FluentValidation.Results;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Generic;
using FreshMvvm;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    /// <summary>
    /// Holds per-session alert state between calls. Nothing here starts filtering non-site alerts
    /// until SetDrivingMode(true) has loaded the feature flag and category settings.
    /// </summary>
    public class DrivingModeStateService : IDrivingModeStateService
    {
        #region Private Properties

        private readonly INativeInteractionService _nativeInteractionService;
        /// <summary>
        /// Supplies the alert type catalog. Each entry's Category is matched against an alert's
        /// AlertTypeCategory to set its priority, check its validity and fill display-text
        /// templates.
        /// </summary>
        private readonly IOfflineSyncManager<AlertTypeSync> _alertTypeSyncService;
        private readonly IGeolocatorService _geoLocatorService;
        private readonly IAlertService _alertService;
        private readonly IHeartBeatService _heartbeatService;
        private readonly IAlertSettingsService _alertSettingsService;

        /// <summary>
        /// Re-entry guard for ProcessQueuesAsync. A call made while it is true returns at once, and
        /// its enqueued item is picked up by the follow-up drain at the end of the running pass.
        /// </summary>
        private bool _isProcessingQueue = false;
        /// <summary>
        /// The alert now chosen for display. It is null when nothing qualifies, and otherwise it is
        /// an object that was present in _alerts when chosen.
        /// </summary>
        private IAlert _currentAlert = null;

        /// <summary>
        /// Starts false, so every non-site category is filtered out of display until
        /// GetAlertsSettings has read the real value.
        /// </summary>
        private bool _featureEnabled;
        /// <summary>
        /// Pending add and remove requests, applied in FIFO order by ProcessQueue.
        /// </summary>
        private ConcurrentQueue<QueueItem<IAlert>> _workQueue;
        /// <summary>
        /// The active alert set. ProcessQueue keeps at most one entry per Id, category and priority
        /// combination, because adds of an existing match and removals of an absent one are
        /// ignored.
        /// </summary>
        private List<IAlert> _alerts;
        /// <summary>
        /// Alert type catalog cache. ProcessQueue and IsAValidAlertTypeCategory load it lazily and
        /// synchronously if it is still null, and GetAlertsSettings replaces it on each drive-mode
        /// start.
        /// </summary>
        private IEnumerable<AlertTypeSync> _alertTypes;

        /// <summary>
        /// Category to user-enabled flag, filled by GetAlertsSettings. Entries are added or
        /// overwritten but never removed, and ClearAllAlerts leaves them alone.
        /// </summary>
        private Dictionary<string, bool> _alertTypeSettings = new Dictionary<string, bool>();
        /// <summary>
        /// Created only when the TSP configuration asks for heartbeat intents. Its tick pushes the
        /// current display state to the native layer.
        /// </summary>
        private Generic.Timer _broadcastTimer;

        /// <summary>
        /// The site display model. It is replaced only when a different site Id becomes current, so
        /// decision and mileage updates change the same instance in between.
        /// </summary>
        private SiteAlertModel _currentSiteModel = new SiteAlertModel();
        private SafetyAlertModel _currentSafetyModel = new SafetyAlertModel();

        /// <summary>
        /// Last decision from the station listener. It is reset when a new site becomes current, on
        /// geofence exit and by ClearAllAlerts.
        /// </summary>
        private DecisionResult _currentDecision = DecisionResult.DecisionEmpty;
        /// <summary>
        /// Periodic heartbeat logging and API reporting, created on every drive-mode start.
        /// </summary>
        private Generic.Timer _drivingHeartbeatTimer;
        private bool _isDriveMode;
        #endregion

        #region Public Properties

        /// <summary>
        /// Read-only views of the state built by the queue processing and by the station message
        /// handlers.
        /// </summary>
        public IAlert CurrentAlert => _currentAlert;
        public SiteAlertModel CurrentSiteModel => _currentSiteModel;
        public SafetyAlertModel CurrentSafetyModel => _currentSafetyModel;

        #endregion

        public DrivingModeStateService(INativeInteractionService nativeInteractionService,
            IOfflineSyncManager<AlertTypeSync> alertTypeSyncService,
            IGeolocatorService geoLocatorService, IAlertService alertService, IHeartBeatService heartbeatService,
            IAlertSettingsService alertSettingsService
        )
        {
            _nativeInteractionService = nativeInteractionService;
            _alertTypeSyncService = alertTypeSyncService;
            _geoLocatorService = geoLocatorService;
            _alertService = alertService;
            _heartbeatService = heartbeatService;
            _alertSettingsService = alertSettingsService;
            
            // Needed so _alerts and _workQueue exist before any queue call, since neither field
            // has an initializer.
            ClearAllAlerts();
        }

        #region Queue methods

        /// <summary>
        /// Resets only the alert state and the decision. Settings, the type cache and the timers
        /// are left as they are, and no message is sent, so subscribers keep their last model until
        /// the next update.
        /// </summary>
        public void ClearAllAlerts()
        {
            _alerts = new List<IAlert>();
            _workQueue = new ConcurrentQueue<QueueItem<IAlert>>();
            _currentAlert = null;
            _currentDecision = DecisionResult.DecisionEmpty;
            _currentSiteModel = new SiteAlertModel();
            _currentSafetyModel = new SafetyAlertModel();
        }

        /// <summary>
        /// The four public entry points differ only in the removal flag. Each returned task
        /// completes when the processing pass it triggered (or the guard's early return) finishes.
        /// </summary>
        public Task QueueSiteAlert(SiteSync site)
        {
            return QueueWorkItem(false, site);
        }

        public Task QueueSafetyAlert(Alert alert)
        {
            return QueueWorkItem(false, alert);
        }

        public Task DismissSiteAlert(SiteSync site)
        {
            return QueueWorkItem(true, site);
        }

        public Task DismissSafetyAlert(Alert alert)
        {
            return QueueWorkItem(true, alert);
        }

        /// <summary>
        /// Runs one pass: apply the queued requests, choose the display alert, and publish only if
        /// that choice changed. It then recurses while the queue still has items. A caller that
        /// arrives mid-pass gets a completed task at once, even though its item is still waiting.
        /// </summary>
        private async Task ProcessQueuesAsync()
        {
            if (!_isProcessingQueue)
            {
                _isProcessingQueue = true;

                ProcessQueue();

                // Must run after ProcessQueue so the choice reflects every add and removal applied
                // in this pass.
                IAlert newAlertToDisplay = DetermineHighestPriorityNotification();

                // This is a reference comparison. Re-queuing an equal alert is ignored by
                // ProcessQueue, so the existing object stays current and nothing is republished.
                if (_currentAlert != newAlertToDisplay)
                {
                    // there has been a new alert to display so publish it
                    _currentAlert = newAlertToDisplay;

                    // update display model
                    await UpdateDisplayModels();

                    Log.Verbose("Broadcasting ProcessAlertsQueue");
                    // Process notifications for new alerts not already displayed
                    MessagingCenter.Send<IDrivingModeStateService>(this, "PROCESS_ALERTS_QUEUE");
                }

                // Cleared before the queue check so the recursive call below is not blocked by the
                // guard.
                _isProcessingQueue = false;

                // Handle items that may have been added while processing the queue
                if (_workQueue.Any())
                {
                    await ProcessQueuesAsync();
                }
            }
        }

        /// <summary>
        /// Returns null when nothing qualifies. Otherwise it keeps the current alert if that alert
        /// is still among the top-priority group, which stops equal-priority alerts from swapping
        /// on every pass.
        /// </summary>
        private IAlert DetermineHighestPriorityNotification()
        {
            // The empty-list case returns before the filters run and before the settings lookups.
            if (_alerts.Count == 0)
            {
                return null;
            }

            // remove alerts that are anything other than Low, Medium, High, or Critical and alert type is enabled by default
            IEnumerable<IAlert> validAlerts = _alerts
                .Where(a => a.Priority != Priority.Unknown)
                .Where(a => ShouldIncludeThisCategory(a.AlertTypeCategory))
                .Where(a => IsAValidAlertTypeCategory(a.AlertTypeCategory))
                .ToList();
            // Beyond this point at least one alert survived the filters. The statement below keeps
            // only the group with the largest Priority enum value, and GroupBy keeps those alerts
            // in their _alerts order.
            if (!validAlerts.Any())
            {
                return null;
            }

            // find the highest priority alert(s)
            IEnumerable<IAlert> orderedValidAlerts = validAlerts
                .GroupBy(a => a.Priority)
                .OrderByDescending(g => g.Key)
                .First()
                .Select(a => a)
                .ToList();

            // if the older current alert isnt in the orderedAlerts return the newest top alert.
            if (orderedValidAlerts.Any(a => AreAlertsEqual(_currentAlert, a)))
            {
                // Example: _alerts holds A (High), B (Critical) and C (Critical). If C is current,
                // C stays current because it is in the Critical group.
                return _currentAlert;
            }

            // Continuing the example: with no current alert, or with current A, the result is B,
            // the first Critical alert in _alerts order.
            return orderedValidAlerts.FirstOrDefault();
        }

#pragma warning disable CS4014
        /// <summary>
        /// Drains the queue by applying each request to _alerts. Non-site alerts have their
        /// Priority overwritten from the type catalog first, so the same category always yields the
        /// same priority on both add and remove.
        /// </summary>
        private void ProcessQueue()
        {
            while (_workQueue.Count > 0)
            {
                QueueItem<IAlert> queueItem = null;
                // TryDequeue can fail if another consumer emptied the queue, and a null item is
                // skipped. The loop then re-checks Count.
                if (_workQueue.TryDequeue(out queueItem) && queueItem != null)
                {
                    IAlert newAlert = queueItem.Item;
                    bool newItemIsRemoval = queueItem.IsRemoval;

                    #region Category Modifiers

                    // apply any flavor of alert modifications here
                    if (newAlert.AlertTypeCategory != AppConstants.Settings.AlertTypeCategorySite)
                    {
                        // A blocking load, used only when the catalog has not been fetched yet. It
                        // sets the cache for the rest of the drain.
                        _alertTypes = _alertTypes ?? AsyncHelper.RunSync(() => _alertTypeSyncService.GetAsync(false));
                        AlertTypeSync alertType = _alertTypes
                            .Where(a => a.Category.Equals(newAlert.AlertTypeCategory))
                            .FirstOrDefault();
                        if (alertType != null)
                        {
                            // This changes the queued alert object itself. Site alerts skip this
                            // block and keep whatever priority the caller gave them.
                            newAlert.Priority = alertType.Priority;
                        }
                        else
                        {
                            // no match so default to Priority.Unknown
                            newAlert.Priority = Priority.Unknown;
                        }
                    }

                    #endregion

                    bool isAlertRemoval = queueItem.IsRemoval;
                    // The match uses AreAlertsEqual, which includes the priority just assigned. A
                    // removal therefore finds the stored copy only if its category still resolves
                    // to the same priority.
                    IAlert currentMatchingAlert = _alerts.FirstOrDefault(a => AreAlertsEqual(a, newAlert));

                    // Three outcomes: remove an existing match, add a new alert, or ignore the
                    // request. A duplicate add or a removal with no match falls through to the
                    // ignore branch.
                    if (isAlertRemoval && currentMatchingAlert != null)
                    {
                        Log.Debug("Alert Removed IsRemoval: {IsRemoval} AlertTypeCategory: {AlertTypeCategory} Id: {Id}",
                            queueItem.IsRemoval, newAlert.AlertTypeCategory, newAlert.Id);
                        _alerts.Remove(currentMatchingAlert);
                    }
                    else if (!isAlertRemoval && currentMatchingAlert == null)
                    {
                        Log.Debug(
                            "Alert Added IsRemoval: {IsRemoval} AlertTypeCategory: {AlertTypeCategory} Id: {Id}",
                            queueItem.IsRemoval, newAlert.AlertTypeCategory, newAlert.Id);
                        _alerts.Add(newAlert);
                    }

                    else
                    {
                        Log.Debug(
                            "Alert Ignored IsRemoval: {IsRemoval} AlertTypeCategory: {AlertTypeCategory} Id: {Id}",
                            queueItem.IsRemoval, newAlert.AlertTypeCategory, newAlert.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Equal when Id, category and priority all match. Two nulls compare equal, which lets a
        /// null current alert match a null entry.
        /// </summary>
        private bool AreAlertsEqual(IAlert alert1, IAlert alert2)
        {
            return alert1?.Id == alert2?.Id && alert1?.AlertTypeCategory == alert2?.AlertTypeCategory &&
                   alert1?.Priority == alert2?.Priority;
        }

        /// <summary>
        /// Enqueue happens before processing so the item is applied in this pass, or in the
        /// follow-up drain of a pass already running.
        /// </summary>
        private Task QueueWorkItem(bool isRemoval, IAlert alert)
        {
            _workQueue.Enqueue(new QueueItem<IAlert>(isRemoval, alert));
            return ProcessQueuesAsync();
        }

        // checks that it is one of the supported types in the db
        private bool IsAValidAlertTypeCategory(string alertTypeCategoryText)
        {
            // Site alerts are always valid and never consult the catalog.
            if (alertTypeCategoryText == AppConstants.Settings.AlertTypeCategorySite)
            {
                return true;
            }

            // These categories are rejected even if the catalog lists them.
            if (alertTypeCategoryText == AppConstants.Settings.AlertTypeCategoryTollExit ||
                alertTypeCategoryText == AppConstants.Settings.AlertTypeCategoryGeneric ||
                alertTypeCategoryText == AppConstants.Settings.AlertTypeCategoryUnknown)
            {
                return false;
            }

            try
            {
                if (string.IsNullOrEmpty(alertTypeCategoryText))
                {
                    return false;
                }

                // we might not have the settings yet
                if (_alertTypes == null)
                {
                    // A lazy blocking load for filtering that runs before drive mode has loaded
                    // the catalog.
                    _alertTypes = AsyncHelper.RunSync(() => _alertTypeSyncService.GetAsync(false));
                }

                // A category absent from the catalog is invalid. Such alerts also got
                // Priority.Unknown in ProcessQueue, so both filters drop them.
                AlertTypeSync alertType = _alertTypes.FirstOrDefault(x => x.Category == alertTypeCategoryText);
                if (alertType == null)
                {
                    return false;
                }
            } catch (Exception ex)
            {
                Log.Error(ex, "Error checking validity of alert type category {AlertTypeCategory}", alertTypeCategoryText);
                // A failed catalog load or lookup hides the alert instead of propagating out of
                // the LINQ filter.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Work zone and directionless work zone both follow the single work-zone setting, because
        /// GetAlertsSettings never stores a directionless entry. Until the work-zone key is in
        /// _alertTypeSettings, they follow the feature flag alone. Categories without a setting fall back to
        /// the feature flag alone.
        /// </summary>
        private bool ShouldIncludeThisCategory(string alertTypeCategoryText)
        {
            // always send a site alert
            if (alertTypeCategoryText == AppConstants.Settings.AlertTypeCategorySite)
            {
                return true;
            }

            // don't handle toll exit
            if (alertTypeCategoryText == AppConstants.Settings.AlertTypeCategoryTollExit)
            {
                return false;
            }

            if (alertTypeCategoryText == AppConstants.Settings.AlertTypeCategoryWorkZone ||
                alertTypeCategoryText == AppConstants.Settings.AlertTypeCategoryDirectionLessWorkZone)
            {
                // A stored false for work zone hides both work zone categories even with the
                // feature on; a stored true or a missing key leaves the feature flag to decide.
                return (!_alertTypeSettings.TryGetValue(AppConstants.Settings.AlertTypeCategoryWorkZone, out bool workZoneEnabled) || workZoneEnabled) && _featureEnabled;
            }

            if (_alertTypeSettings.ContainsKey(alertTypeCategoryText))
            {
                // A category with its own entry needs both that entry and the feature flag to be
                // true.
                return _alertTypeSettings[alertTypeCategoryText] && _featureEnabled;
            }

            // default to the feature
            return _featureEnabled;
        }

        #endregion

        #region Display Models

        /// <summary>
        /// Rebuilds the model matching the current alert's runtime type and publishes it. With no
        /// current alert it does nothing, so the last published models are not cleared.
        /// </summary>
        public async Task UpdateDisplayModels()
        {
            if (_currentAlert == null)
            {
                return;
            }

            // Each type check publishes only its own model; the other model keeps its last
            // content.
            SiteSync siteSync = _currentAlert as SiteSync;
            if (siteSync != null)
            {
                UpdateCurrentSiteModel(siteSync);
                MessagingCenter.Send<IDrivingModeStateService, SiteAlertModel>(this, "SITE_ALERT_MODEL_UPDATE", _currentSiteModel);
            }

            Alert alert = _currentAlert as Alert;
            if (alert != null)
            {
                await UpdateCurrentSafetyAlertModel(alert);
                MessagingCenter.Send<IDrivingModeStateService, SafetyAlertModel>(this, "SAFETY_ALERT_MODEL_UPDATE", _currentSafetyModel);
            }
        }

        #region Site

        /// <summary>
        /// Reuses the model while the same site Id stays current and only refreshes the decision
        /// texts. A new Id gets a fresh model, an Approaching state and a one-time distance
        /// estimate. A null site resets to a blank model without publishing.
        /// </summary>
        private void UpdateCurrentSiteModel(SiteSync siteSync)
        {
            if (siteSync == null)
            {
                _currentSiteModel = new SiteAlertModel();
                return;
            }

            // A site change drops the decision from the previous site, so a new site starts as
            // Approaching.
            if (_currentSiteModel.Id != siteSync.Id)
            {
                _currentDecision = DecisionResult.DecisionEmpty;

                _currentSiteModel = new SiteAlertModel
                {
                    Id = siteSync.Id,
                    SiteName = siteSync.SiteName,
                };
                
                // No trip point means MilesRemaining is left unset until
                // HandleMilesRemainingUpdated supplies it.
                TripPoint lastLocation = _geoLocatorService.CurrentTrip?.SignificantCurrentPoint;

                if (lastLocation != null && _currentSiteModel.MilesRemaining == null)
                {
                    // Rounds the straight-line distance to the nearest tenth of a mile. For
                    // example, 2.37 miles gives 2.4.
                    double distanceToSite = Math.Round(GeolocationHelper.GetDistanceInMiles(lastLocation.Latitude, lastLocation.Longitude,
                                                            siteSync.RampEntranceLatitude, siteSync.RampEntranceLongitude), 1);

                    _currentSiteModel.MilesRemaining = distanceToSite.ToString();
                }
            }

            // Maps the decision to display texts. Example: Pull_In gives PullIn status, "PULL IN"
            // and "ENTER WEIGH STATION" with no reason. Any value not listed goes to the default
            // branch and leaves the previous texts unchanged.
            switch (_currentDecision)
            {
                case DecisionResult.Bypass:
                    _currentSiteModel.CurrentWeighStationStatus = WeighStationStatus.Bypass;
                    _currentSiteModel.CurrentDescription = "BYPASS";
                    _currentSiteModel.CurrentInstruction = "OK TO KEEP DRIVING";
                    _currentSiteModel.CurrentReason = null;
                    break;
                case DecisionResult.Pull_In:
                    _currentSiteModel.CurrentWeighStationStatus = WeighStationStatus.PullIn;
                    _currentSiteModel.CurrentDescription = "PULL IN";
                    _currentSiteModel.CurrentInstruction = "ENTER WEIGH STATION";
                    _currentSiteModel.CurrentReason = null;
                    break;
                case DecisionResult.Pull_In_OSOW:
                    _currentSiteModel.CurrentWeighStationStatus = WeighStationStatus.OSOW;
                    _currentSiteModel.CurrentDescription = "FOLLOW";
                    _currentSiteModel.CurrentInstruction = "STATION ROAD SIGNS";
                    _currentSiteModel.CurrentReason = null;
                    break;
                case DecisionResult.Pass_By:
                    _currentSiteModel.CurrentWeighStationStatus = WeighStationStatus.PassBy;
                    _currentSiteModel.CurrentDescription = "FOLLOW";
                    _currentSiteModel.CurrentInstruction = "IN-CAB TRANSPONDER";
                    _currentSiteModel.CurrentReason = null;
                    break;
                // Both refusal variants show the same texts and the same "NO DECISION" reason.
                case DecisionResult.Not_Allowed_To_Pull_In:
                case DecisionResult.NotAllowedToPullIn_WrongWayTag:
                    _currentSiteModel.CurrentWeighStationStatus = WeighStationStatus.Closed;
                    _currentSiteModel.CurrentDescription = "FOLLOW";
                    _currentSiteModel.CurrentInstruction = "STATION ROAD SIGNS";
                    _currentSiteModel.CurrentReason = "NO DECISION";
                    break;
                case DecisionResult.DecisionEmpty:
                    _currentSiteModel.CurrentWeighStationStatus = WeighStationStatus.Approaching;
                    _currentSiteModel.CurrentDescription = "APPROACHING";
                    _currentSiteModel.CurrentInstruction = "WEIGH STATION";
                    _currentSiteModel.CurrentReason = null;
                    break;
                default:
                    break;
            }

            // set status type
            switch (_currentSiteModel.CurrentWeighStationStatus)
            {
                // Approaching maps to StatusType.Unknown and every decided state maps to Used. Any
                // other status leaves StatusType as it was.
                case WeighStationStatus.Approaching:
                    _currentSiteModel.StatusType = StatusType.Unknown;
                    return;
                case WeighStationStatus.PullIn:
                case WeighStationStatus.Bypass:
                case WeighStationStatus.OSOW:
                case WeighStationStatus.PassBy:
                case WeighStationStatus.Closed:
                    _currentSiteModel.StatusType = StatusType.Used;
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Rebuilds and publishes after each listener decision. If the current alert is not a
        /// SiteSync, the cast yields null and a blank site model is what gets published.
        /// </summary>
        private void HandleStationDecision(ISiteListenerService arg1, DecisionResult arg2)
        {
            _currentDecision = arg2;
            UpdateCurrentSiteModel(_currentAlert as SiteSync);
            MessagingCenter.Send<IDrivingModeStateService, SiteAlertModel>(this, "SITE_ALERT_MODEL_UPDATE", _currentSiteModel);
        }

        /// <summary>
        /// Overwrites the initial rounded estimate with the listener's unrounded value, so 2.37 is
        /// shown as "2.37" and not "2.4".
        /// </summary>
        private void HandleMilesRemainingUpdated(ISiteListenerService arg1, double arg2)
        {
            _currentSiteModel.MilesRemaining = arg2.ToString();
            MessagingCenter.Send<IDrivingModeStateService, SiteAlertModel>(this, "SITE_ALERT_MODEL_UPDATE", _currentSiteModel);
        }

        /// <summary>
        /// Only the decision is cleared. The site texts stay until the next model rebuild, but the
        /// broadcast tick reports AlertData as "DecisionEmpty" at once.
        /// </summary>
        private void HandleSiteExit(ISiteListenerService arg1, string arg2)
        {
            _currentDecision = DecisionResult.DecisionEmpty;
        }

        #endregion

        #region Alerts

        /// <summary>
        /// Builds a new model only when the alert Id changes. The same Id keeps the earlier model,
        /// including any expiry text computed then.
        /// </summary>
        private async Task UpdateCurrentSafetyAlertModel(Alert alert)
        {
            if (alert == null)
            {
                _currentSafetyModel = new SafetyAlertModel();
                return;
            }

            if (_currentSafetyModel.Id != alert.Id)
            {
                _currentSafetyModel = await GetSafetyAlertModel(alert);
            }
        }

        /// <summary>
        /// Builds the safety display model from the alert type's display templates and the alert's
        /// DynamicMetadata. Any failure inside the try is logged, and the model is returned with
        /// whatever fields were set before it.
        /// </summary>
        public async Task<SafetyAlertModel> GetSafetyAlertModel(Alert alert)
        {
            SafetyAlertModel model = new SafetyAlertModel()
            {
                Id = alert.Id,
                AlertCategory = alert.AlertTypeCategory,
                BaseAlert = alert
            };

            try
            {
                // This fetches the catalog again instead of using the _alertTypes cache. A missing
                // type leaves alertType null, and the templates then resolve to empty text.
                AlertTypeSync alertType = (await this._alertTypeSyncService.GetAsync(false)).FirstOrDefault(x => x.Category == alert.AlertTypeCategory);
                var delimiter = AppConstants.Settings.AlertUiDelimiter;

                // Congestion texts are built from the road name, delay and current speed metadata.
                // Every other category looks up the DisplayText1-3 metadata keys before falling
                // back to the type's templates.
                if (alert.AlertTypeCategory == AppConstants.Settings.AlertTypeCategoryCongestion)
                {
                    model.AlertDescription = this.GetDisplayTextFromMetaData(alertType?.DisplayText1, delimiter, alert, AppConstants.Settings.AlertMetaDataRoadName);
                    model.AlertMessage = this.GetDisplayTextFromMetaData(alertType?.DisplayText2, delimiter, alert, AppConstants.Settings.AlertMetaDataDelay); 
                    model.AlertSecondaryMessage = this.GetDisplayTextFromMetaData(alertType?.DisplayText3, delimiter, alert, AppConstants.Settings.AlertMetaDataCurrentSpeed);
                }
                else
                {
                    model.AlertDescription = this.GetDisplayTextFromMetaData(alertType?.DisplayText1, delimiter, alert, "DisplayText1");
                    // Only the main message is upper-cased, and this happens before any expiry
                    // suffix is appended.
                    model.AlertMessage = this.GetDisplayTextFromMetaData(alertType?.DisplayText2, delimiter, alert, "DisplayText2").ToUpper();
                    model.AlertSecondaryMessage = this.GetDisplayTextFromMetaData(alertType?.DisplayText3, delimiter, alert, "DisplayText3");
                }

                // The expiry check is nested here, so an AlertEventExpiryDateTime value has no
                // effect unless a DisplayTimeInSeconds key is also present.
                if (alert.DynamicMetadata != null && alert.DynamicMetadata.TryGetValue("DisplayTimeInSeconds", out string displayTime))
                {
                    // A failed parse yields 0, which the positive check below treats as no
                    // override.
                    int.TryParse(displayTime, out int displayTimeInSeconds);

                    if (displayTimeInSeconds > 0)
                    {
                        model.DisplayTimeSeconds = displayTimeInSeconds;
                    }

                    if (alert.DynamicMetadata.TryGetValue("AlertEventExpiryDateTime", out string alertEventExpiry))
                    {
                        if (!string.IsNullOrEmpty(alertEventExpiry))
                        {
                            // RoundtripKind keeps the offset or UTC marker from the string, so
                            // ToLocalTime converts correctly. A value that cannot be parsed throws
                            // and goes to the catch.
                            DateTime expiration = DateTime
                                .Parse(alertEventExpiry, null, System.Globalization.DateTimeStyles.RoundtripKind)
                                .ToLocalTime();

                            // Example: an expiry later today gives " IN EFFECT UNTIL 3:05 PM", and
                            // an expiry on another day puts month/day before the time.
                            string formatStr = "MM/dd h:mm tt";  // MM/dd if different day
                            if (expiration.Date == DateTime.Now.Date)
                            {
                                formatStr = "h:mm tt";  // just times if same day
                            }
                            string expirationStr = expiration.ToString(formatStr);

                            model.AlertMessage += " IN EFFECT UNTIL " + expirationStr;
                        }
                    }
                }

                // Fetched last, so an exception earlier in the block leaves the model without an
                // image.
                model.SvgImage = await _alertService.GetAlertImageBase64String(alert, alertType);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error setting alert data from template for alert {@alert}", alert);
            }

            return model;
        }

        /// <summary>
        /// Resolves one display field. Metadata takes precedence over the type template. The three
        /// congestion monikers always return a fixed phrase (with the value when present) whenever
        /// DynamicMetadata exists; other monikers return the metadata value for their key if
        /// present.
        /// </summary>
        private string GetDisplayTextFromMetaData(string displayText,
            string delimiter,
            Alert alert,
            string moniker)
        {
            if (alert.DynamicMetadata != null)
            {
                //building descriptions differently for congestion due to wanting different title handling.
                if (moniker == AppConstants.Settings.AlertMetaDataRoadName)
                {
                    if (alert.DynamicMetadata.TryGetValue(AppConstants.Settings.AlertMetaDataRoadName, out string roadName))
                    {
                        return roadName + " Congestion alert";

                    }
                    else
                    {
                        return "Congestion ahead";
                    }
                }
                // Example: a delay value of "12" gives "Expect delays of 12 minutes", and a
                // missing key gives "Expect delays".
                if (moniker == AppConstants.Settings.AlertMetaDataDelay)
                {
                    if (alert.DynamicMetadata.TryGetValue(AppConstants.Settings.AlertMetaDataDelay, out string delay))
                    {
                        return "Expect delays of " + delay + " minutes";

                    }
                    else
                    {
                        return "Expect delays";
                    }
                }
                if (moniker == AppConstants.Settings.AlertMetaDataCurrentSpeed)
                {
                    if (alert.DynamicMetadata.TryGetValue(AppConstants.Settings.AlertMetaDataCurrentSpeed, out string speed))
                    {
                        return "Expect slow speeds about " + speed + " MPH";

                    }
                    else
                    {
                        return "Expect slow speeds";
                    }
                }
                // Returns the raw metadata value, which skips template substitution.
                if (alert.DynamicMetadata.TryGetValue(moniker, out string result))
                {
                    return result;
                }
            }

            // Used when there is no metadata, or when a non-congestion moniker has no entry.
            return this.DetermineDisplayText(displayText, delimiter, alert);
        }

        /// <summary>
        /// Fills a template by replacing each delimiter-prefixed token with the same-named property
        /// of the alert, read by reflection. Example: with a delimiter of "#" and an Id of 42,
        /// "Exit #Id ahead" becomes "Exit 42 ahead".
        /// </summary>
        private string DetermineDisplayText(string displayText,
            string delimiter,
            Alert alert)
        {
            // Blank templates give empty text, never null.
            if (string.IsNullOrWhiteSpace(displayText))
            {
                return string.Empty;
            }

            // Text without the delimiter is returned as-is with no reflection.
            if (!displayText.Contains(delimiter))
            {
                return displayText;
            }

            // Splitting uses only the first character of the delimiter, while the replacement
            // below uses the whole delimiter string.
            char delim = delimiter.ToCharArray()[0];
            var result = displayText;

            try
            {
                var instructionText = displayText.Split(delim);

                // Starts at 1 because the segment before the first delimiter is literal text.
                for (int i = 1; i < instructionText.Length; i++)
                {
                    var keyValue = instructionText[i];

                    // The token ends at the first space. A segment with no space is used whole as
                    // the property name.
                    int index = keyValue.IndexOf(' ');

                    if (index > 0)
                    {
                        keyValue = keyValue.Substring(0, index);
                    }

                    // An unknown property name short-circuits to null, and Replace then deletes
                    // the token. A property whose value is null throws here and the whole text
                    // becomes empty.
                    var value = alert.GetType().GetProperty(keyValue)?.GetValue(alert).ToString();

                    // Replace substitutes every occurrence of the token, so a repeated placeholder
                    // is filled each time it appears.
                    result = result.Replace($"{delimiter}{keyValue}", value);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error determining display text using DisplayText \"{DisplayText}\" and \"{Delimiter}\" for alert {@alert}", displayText, delimiter, alert);
                return string.Empty;
            }

            return result;
        }

        #endregion

        #endregion

        #region Location Services

        public bool IsDrivingModeEnabled()
        {
            return _isDriveMode;
        }

        /// <summary>
        /// Both enabling and disabling clear all alert state first, so no alert carries over
        /// between sessions.
        /// </summary>
        public async Task SetDrivingMode(bool enabled)
        {
            _isDriveMode = enabled;
            ClearAllAlerts();
            if (_isDriveMode)
            {
                MessagingCenter.Subscribe<ISiteListenerService, double>(this, "Messages.Station.MilesRemaining.Updated", HandleMilesRemainingUpdated);
                MessagingCenter.Subscribe<ISiteListenerService, DecisionResult>(this, "Messages.Station.Decision", HandleStationDecision);
                MessagingCenter.Subscribe<ISiteListenerService, string>(this, "SITE_GEOFENCE_EXIT", HandleSiteExit);

                // start listening on broadcast
                _broadcastTimer?.Dispose();
                // Timers from an earlier enable are disposed before new ones are created, so
                // repeated enables do not stack timers.
                _drivingHeartbeatTimer?.Dispose();

                // Awaited before the timers start, so the feature flag and category settings are
                // in place before the first tick.
                await GetAlertsSettings();

                // The TSP service is resolved from the container at call time, and any null in the
                // chain means no broadcast timer.
                if (FreshIOC.Container.Resolve<ITSPIntegrationService>()?.CurrentTSP?.Configuration.BroadcastDriveModeHeartbeatIntents == true)
                {
                    _broadcastTimer = new Generic.Timer(broadcastTimer_Tick, null, 0, 2000);
                }
                
                // Its period argument is 900 times the broadcast timer's 2000.
                _drivingHeartbeatTimer = new Generic.Timer(drivingHeartbeatTimer_tick, null, 0, 1800000);
                Log.Information("DrivingModeStarted");
            }
            else
            {
                // Disposing stops future ticks, but a tick already under way can still run, which
                // the broadcast tick's mode check handles.
                MessagingCenter.Unsubscribe<ISiteListenerService, double>(this, "Messages.Station.MilesRemaining.Updated");
                MessagingCenter.Unsubscribe<ISiteListenerService, DecisionResult>(this, "Messages.Station.Decision");
                MessagingCenter.Unsubscribe<ISiteListenerService, string>(this, "SITE_GEOFENCE_EXIT");
                _broadcastTimer?.Dispose();
                _drivingHeartbeatTimer?.Dispose();
                Log.Information("DrivingModeStopped");
            }
        }

        /// <summary>
        /// Logs a heartbeat with the shared telemetry properties plus the mode, and the location
        /// when in drive mode with a known trip point. It then sends the in-motion API event only
        /// while drive mode is on.
        /// </summary>
        private async Task drivingHeartbeatTimer_tick(object state)
        {
            // Copying the properties into a new dictionary lets this tick add its keys without
            // changing the shared set.
            var dictionary = new Dictionary<string, string>(AppCenterManager.Current.Properties)
            {
                { "EventDateTime", DateTime.UtcNow.ToString() },
                { "IsInDriveMode", IsDrivingModeEnabled().ToString()},
            };


            // Location keys are added only when drive mode is on and the trip has a current point.
            if (IsDrivingModeEnabled())
            {
                if (_geoLocatorService.CurrentTrip?.SignificantCurrentPoint != null)
                {
                    TripPoint locationToReport = _geoLocatorService.CurrentTrip.SignificantCurrentPoint;

                    dictionary["Latitude"] = locationToReport.Latitude.ToString();
                    dictionary["Longitude"] = locationToReport.Longitude.ToString();
                    dictionary["Bearing"] = locationToReport.Bearing.ToString();
                    dictionary["Speed"] = locationToReport.Speed.ToString();
                    dictionary["Accuracy"] = locationToReport.Accuracy.ToString();
                }
            }

            // The dictionary is attached as log properties for this single event.
            Log.ForContext(PropertyEnricher.Create(dictionary)).Information("Heartbeat");

            // Send the Heartbeat API event asynchronously
            // we don't want this lock up our broadcast intent loop
            if (IsDrivingModeEnabled())
            {
                // Awaited within this tick only, so a slow call delays this callback and not the
                // broadcast timer.
                await _heartbeatService.SendInMotionHeartbeatEvent();
            }
        }

        /// <summary>
        /// Sends the native layer an event describing what is now on screen: the site, the safety
        /// alert, or a "None" placeholder.
        /// </summary>
        private Task broadcastTimer_Tick(object state)
        {
            // this can happen when the intent is disabled but Generic.Timer hasn't been disposed yet.
            if (!IsDrivingModeEnabled())
            {
                return Task.CompletedTask;
            }

            // determine broadcast event
            BroadcastEvent eventToBroadcast;
            // Matching is by Id only and the site model is checked first, so a safety alert
            // sharing an Id with the site model is broadcast as the site.
            if (_currentAlert != null && _currentAlert.Id == _currentSiteModel.Id)
            {
                eventToBroadcast = new BroadcastEvent
                {
                    Id = _currentSiteModel.Id,
                    Name = _currentSiteModel.SiteName,
                    Priority = _currentAlert.Priority,
                    AlertType = BroadcastClassification.Site,
                    AlertTypeCategory = null,
                    AlertData = _currentDecision.ToString(),
                    EnterOrExit = IsEnterOrExit.Unknown,
                    AlertImageBase64 = null,
                    DisplayText1 = _currentSiteModel.CurrentDescription,
                    DisplayText2 = _currentSiteModel.CurrentInstruction,
                    DisplayText3 = _currentSiteModel.CurrentReason,
                    MilesRemaining = _currentSiteModel.MilesRemaining
                };
            }
            else if (_currentAlert != null && _currentAlert.Id == _currentSafetyModel.Id)
            {
                // A safety event carries the category as its name and the base64 image, and leaves
                // MilesRemaining unset.
                eventToBroadcast = new BroadcastEvent
                {
                    Id = _currentSafetyModel.Id,
                    Name = _currentSafetyModel.AlertCategory,
                    Priority = _currentAlert.Priority,
                    AlertType = BroadcastClassification.Alert,
                    AlertTypeCategory = _currentSafetyModel.AlertCategory,
                    AlertData = null,
                    EnterOrExit = IsEnterOrExit.Unknown,
                    AlertImageBase64 = _currentSafetyModel.SvgImage,
                    DisplayText1 = _currentSafetyModel.AlertDescription,
                    DisplayText2 = _currentSafetyModel.AlertMessage,
                    DisplayText3 = _currentSafetyModel.AlertSecondaryMessage
                };
            }
            else
            {
                // Used when there is no current alert or neither model matches it, so receivers
                // always get an update on every tick.
                eventToBroadcast = new BroadcastEvent
                {
                    Id = "None",
                    Name = "None",
                    Priority = Priority.Unknown,
                    AlertType = BroadcastClassification.Unknown,
                    AlertTypeCategory = "None",
                    AlertData = null,
                    EnterOrExit = IsEnterOrExit.Unknown,
                    AlertImageBase64 = null,
                    DisplayText1 = null,
                    DisplayText2 = null,
                    DisplayText3 = null,
                    MilesRemaining = null
                };
            }

            // Sent on every tick whether or not anything changed since the last one.
            _nativeInteractionService.BroadcastEvent(eventToBroadcast, "com.ixvanix.motion.Event.Update");
            return Task.CompletedTask;
        }

        #endregion

        #region Settings

        /// <summary>
        /// Loads the feature flag, refreshes the alert type cache and stores one enabled flag per
        /// user-controllable category. Categories are queried one at a time.
        /// </summary>
        private async Task GetAlertsSettings()
        {
            // Read first because ShouldIncludeThisCategory combines this flag with every
            // per-category setting.
            _featureEnabled = await this._alertSettingsService.IsFeatureEnabled();

            // get all the alert types the user can enable/disable
            _alertTypes = await this._alertTypeSyncService.GetAsync(false);
            // Toll exit is never shown, and directionless work zone follows the work zone entry,
            // so neither gets a stored setting.
            var alertTypes = _alertTypes.Where(a => a.Category != AppConstants.Settings.AlertTypeCategoryTollExit &&
                                                    a.Category != AppConstants.Settings.AlertTypeCategoryDirectionLessWorkZone).ToList();

            foreach (var alertType in alertTypes)
            {
                var setting = await this._alertSettingsService.IsCategoryEnabled(alertType.Category);
                _alertTypeSettings[alertType.Category] = setting;
            }
        }

        #endregion

    }
}
