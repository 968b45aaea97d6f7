/*
 * Caches proximity alerts for the current trip and serves them, with their images, to callers.
 * FetchProximityAlerts queries the alert repository by classification, keeps each source's result
 * in its own field, and rebuilds one merged array from them. Both Get overloads only read that
 * merged array, so they see nothing until a fetch has run. GetAlertImageBase64String does not use
 * the cache: it resolves a template by category, looks up an optional per-alert image, and picks
 * day or night artwork from the global night-mode setting.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class AlertService : IAlertService
    {
        IAlertRepository _alertRepository;
        IOfflineSyncManager<AlertTypeSync> _alertTypeService;
        private IAppSettingsService _settingsService;
        private List<string> _disabledAlerts;

        /// <summary>
        /// The merged result read by both Get overloads, rebuilt from the three per-source arrays
        /// below on every fetch.
        /// </summary>
        private Alert[] _allAlerts;
        private Alert[] _motionAlerts;
        private Alert[] _realTimeAlerts;
        private Alert[] _parkingAlerts;

        public AlertService(IAlertRepository alertRepo, IOfflineSyncManager<AlertTypeSync> alertTypeService, IAppSettingsService settingService)
        {
            _alertRepository = alertRepo;
            _alertTypeService = alertTypeService;
            _settingsService = settingService;
            _disabledAlerts = new List<string>();
        }

        /// <summary>
        /// Throws when the trip or its significant point is missing, while a missing bearing
        /// becomes 0. Only the sources selected by classification are re-fetched; the others keep
        /// their arrays from earlier calls and still take part in the merge.
        /// </summary>
        public async Task FetchProximityAlerts(int fetchRadius, CurrentTrip currentTrip, int classification = 0)
        {
            var currentLocation = currentTrip?.SignificantCurrentPoint;
            double currentBearing = currentTrip?.AverageBearing ?? 0;

            if (currentLocation == null)
            {
                throw new Exception("Current location unavailable. Unable to fetch proximity alerts.");
            }

            Geolocation currentGeolocation = new Geolocation() { Latitude = currentLocation.Latitude, Longitude = currentLocation.Longitude };

            if (classification == (int)AlertClassification.All || classification == (int)AlertClassification.MotionAlert)
            {
                // The radius is multiplied by 1000 here and for parking alerts but passed unscaled
                // to the live alerts call, so fetchRadius 5 sends 5000 to this query and 5 to that
                // one.
                _motionAlerts = await _alertRepository.Get(currentGeolocation, fetchRadius * 1000);
            }          

            // Get the inrix (live traffic alerts)
            if (classification == (int)AlertClassification.LiveAlert)
            {
                // Live and parking alerts are fetched only for the LiveAlert classification, not
                // for All.
                _realTimeAlerts = await _alertRepository.GetInrixAlerts(currentGeolocation, currentBearing, fetchRadius);

                // Get the parking alerts
                _parkingAlerts = await _alertRepository.GetInrixParkingAlerts(currentGeolocation, fetchRadius * 1000);
            }
           
            if (_realTimeAlerts != null && _motionAlerts != null)
            {
                // Union drops alerts that are equal by Alert's equality and keeps live alerts
                // first.
                _allAlerts = _realTimeAlerts.Union(_motionAlerts).ToArray();
            }
            else
            {
                // If both are null, _allAlerts stays null here, and parking alerts alone are
                // then used when present.
                _allAlerts = _realTimeAlerts ?? _motionAlerts;
            }

            if(_parkingAlerts != null)
            {
                _allAlerts = _allAlerts?.Union(_parkingAlerts).ToArray() ?? _parkingAlerts;
            }      
        }

        /// <summary>
        /// Get the cached list of all alerts
        /// </summary>
        public Alert[] Get()
        {
            if (_allAlerts != null)
            {
                return _allAlerts;
            }

            // A new empty array, so callers can enumerate before the first fetch without a null
            // check.
            return new Alert[0];
        }

        /// <summary>
        /// Get a specific alert by its id, and if none is found look for an alert with that look up id.
        /// This allows us to support either the id or the lookupId within our app.
        /// </summary>
        public Alert Get(string id)
        {
            if (_allAlerts == null)
            {
                return null;
            }

            // The first alert in merged order whose Id or LookupId equals the given id is
            // returned.
            return _allAlerts.FirstOrDefault((a) => { return a.Id.Equals(id) || a.LookupId.Equals(id); });
        }

        public async Task<string> GetAlertImageBase64String(Alert alert, AlertTypeSync alertTemplate = null)
        {
            if (alert == null)
                return null;

            // With no template passed, the synced alert types are read and the first whose
            // Category equals the alert's AlertTypeCategory is used; no match leaves it null.
            alertTemplate ??= await _alertTypeService.GetAsync(false)
                .ContinueWith(task =>
                {
                    return task.Result.FirstOrDefault(template => template.Category == alert.AlertTypeCategory);
                });

            AlertImage dynamicImage = null;
            string dynImageId = null;
            // The dynamic image is looked up only when DynamicMetadata has an ImageId entry; a
            // null dictionary counts as no entry.
            if ((alert.DynamicMetadata?.TryGetValue("ImageId", out dynImageId) ?? false))
                dynamicImage = await _alertRepository.GetAlertImageById(dynImageId);

            // Night mode, read with Disabled as the fallback, sets the order: dynamic night image,
            // dynamic day image, then the template's night image. With night mode off, it is the
            // dynamic day image, then the template's day image. The first non-empty candidate wins
            // and none gives null, so in night mode a template with only a day image yields null.
            return await AppSettingHelper.AsEnum(
                _settingsService.GetGlobalSetting("NighttimeModeValue"), NighttimeMode.Disabled) switch
            {
                NighttimeMode.Enabled when dynamicImage != null && !string.IsNullOrEmpty(dynamicImage.ImageNightTimeBase64) =>
                    dynamicImage.ImageNightTimeBase64,

                NighttimeMode.Enabled when dynamicImage != null && !string.IsNullOrEmpty(dynamicImage.ImageBase64) =>
                    dynamicImage.ImageBase64,

                NighttimeMode.Enabled when alertTemplate != null && !string.IsNullOrEmpty(alertTemplate.ImageNighttimeBase64) =>
                    alertTemplate.ImageNighttimeBase64,

                NighttimeMode.Disabled when dynamicImage != null && !string.IsNullOrEmpty(dynamicImage.ImageBase64) =>
                    dynamicImage.ImageBase64,

                NighttimeMode.Disabled when alertTemplate != null && !string.IsNullOrEmpty(alertTemplate.ImageBase64) =>
                    alertTemplate.ImageBase64,

                _ => null
            };
        }
    }
}
