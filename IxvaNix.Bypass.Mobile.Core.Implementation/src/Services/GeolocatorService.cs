/*
 * Turns raw location updates into a running trip summary. StartTripAsync subscribes
 * HandlePositionChanged to the location update service and starts the background helper. Each
 * update then derives speed and bearing against the previous significant point, refreshes averages
 * over recent points, notifies SignificantPointUpdated and feeds the geofence manager.
 * StopTripAsync detaches the handler, unregisters all geofences and stops the helper, leaving
 * CurrentTrip in place.
 */
namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    using Serilog;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using global::Xamarin.Essentials;
    using global::Xamarin.Forms;
    using IxvaNix.Bypass.Mobile.Core.Helpers;
    using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
    using Interfaces.Dependencies;
    using Interfaces.Services;
    using Models;
    using Geofencing = IxvaNix.Common.Geofencing;

    public class GeolocatorService : IGeolocatorService
    {
        private IGeolocationBackgroundHelper _geolocationBackgroundHelper;
        private IGeolocationUpdateService _locationUpdateService;

        public GeolocatorService(IGeolocationBackgroundHelper geolocationBackgroundHelper)
        {
            _geolocationBackgroundHelper = geolocationBackgroundHelper;
            _locationUpdateService = DependencyService.Get<IGeolocationUpdateService>();
        }

        ~GeolocatorService()
        {
            _locationUpdateService.LocationUpdated -= HandlePositionChanged;
        }

        public CurrentTrip CurrentTrip { get; protected set; }

        public event SignificantPointDelegate SignificantPointUpdated;

        public async Task StartTripAsync()
        {
            Log.Debug("Starting Geolocator Service Trip");

            // If this is not the first start attempt, make sure we aren't double-attaching handlers:
            _locationUpdateService.LocationUpdated -= HandlePositionChanged;

            // Then reload and bind to handlers again:
            _locationUpdateService = DependencyService.Get<IGeolocationUpdateService>();
            _locationUpdateService.LocationUpdated += HandlePositionChanged;

            // A fresh CurrentTrip on each start means points from an earlier trip never feed the
            // new averages.
            CurrentTrip = new CurrentTrip();

            await _geolocationBackgroundHelper.Start();
        }

        public async Task StopTripAsync()
        {
            Log.Debug("Stopping Geolocator Service Trip");

            // Stop background services first to make sure we don't double-invoke stuff
            _locationUpdateService.LocationUpdated -= HandlePositionChanged;
            Geofencing.GeofenceManager.Current.UnregisterAllGeofences();
            await _geolocationBackgroundHelper.Stop();
        }

        /// <summary>
        /// The first update of a trip only becomes FirstPoint, with Speed 0 and no significant
        /// point. From the second update on, speed and bearing are derived against the previous
        /// significant point, or against FirstPoint when there is none yet.
        /// </summary>
        private void HandlePositionChanged(object sender, LocationUpdateEventArgs e)
        {
            var prev = CurrentTrip.SignificantCurrentPoint;
            var cur = new TripPoint
            {
                LocationTimestamp = e.Point.LocationTimestamp,
                Timestamp = System.DateTime.Now,
                Accuracy = e.Point.Accuracy,
                Latitude = e.Point.Latitude,
                Longitude = e.Point.Longitude,
                Speed = 0
            };

            if (CurrentTrip.FirstPoint == null)
            {
                CurrentTrip.FirstPoint = cur;
            }
            else if (prev == null)
            {
                prev = CurrentTrip.FirstPoint;
                var meters = GeolocationHelper.GetDistanceInMeters(prev.Latitude, prev.Longitude, cur.Latitude, cur.Longitude);
                CurrentTrip.SignificantPreviousPoint = prev;
                CurrentTrip.SignificantCurrentPoint = cur;
                FixBearingAndSpeed(prev, cur, e, meters);
            }
            else
            {
                var distance = GeolocationHelper.GetDistanceInMeters(prev.Latitude, prev.Longitude, cur.Latitude, cur.Longitude);
                // A jump of 5000 m or more discards the whole trip and this update. The next
                // update then starts over as FirstPoint, and nothing is notified for this one.
                if (distance >= 5000)
                {
                    // Reset if distance calculations are too large, indicates best positions are flapping around too much.
                    CurrentTrip = new CurrentTrip();
                    return;
                }

                CurrentTrip.SignificantPreviousPoint = prev;
                CurrentTrip.SignificantCurrentPoint = cur;
                FixBearingAndSpeed(prev, cur, e, distance);
            }

            CurrentTrip.TripPoints.Add(cur);
            // The averages cover the five newest points, including this one, and are taken before
            // the 20-second pruning below.
            var newestPoints = CurrentTrip.TripPoints.OrderByDescending(x => x.Timestamp).Take(5);
            CurrentTrip.AverageSpeed = newestPoints.Average(t => t.Speed);
            var bearingRads = newestPoints.Select(t => t.Bearing * Math.PI / 180.0).ToList();
            // Bearings are averaged as unit vectors so that values either side of north do not
            // cancel. Example: 350° and 10° give a mean sine of 0 and a mean cosine of about
            // 0.985, so atan2 yields 0°, where a plain average would give 180°. Adding 360 before
            // the modulo maps negative results such as -90° to 270°.
            var meanRad = Math.Atan2(bearingRads.Average(b => Math.Sin(b)), bearingRads.Average(b => Math.Cos(b)));
            CurrentTrip.AverageBearing = (meanRad * 180.0 / Math.PI + 360.0) % 360.0;

            // Age is measured against the local Timestamp set on receipt, not LocationTimestamp.
            CurrentTrip.TripPoints.RemoveAll(x => (DateTime.Now - x.Timestamp) > TimeSpan.FromSeconds(20));

            SignificantPointUpdated?.Invoke(CurrentTrip);

            // Geofences are processed only once a significant point exists, which is from the
            // second accepted update onward.
            if (CurrentTrip.SignificantCurrentPoint != null)
            {
                Geofencing.TripPoint geoTrip = CurrentTrip.ToCurrentGeofenceTripPoint();
                Geofencing.GeofenceManager.Current.ProcessGeofences(geoTrip);
            }
        }

        private void FixBearingAndSpeed(TripPoint prev, TripPoint cur, LocationUpdateEventArgs e, double distanceFromPrevious)
        {
            // A reported bearing or speed that is approximately zero is treated as missing and
            // replaced by one computed from the two points. Computed speed is distance divided by
            // the gap between their local timestamps.
            cur.Bearing = (!e.Point.Bearing.LatLngIsApproximatelyEqualTo(0)) ? e.Point.Bearing : GeolocationHelper.GetBearingFromPoints(prev.Latitude, prev.Longitude, cur.Latitude, cur.Longitude);

            double s = (!e.Point.Speed.LatLngIsApproximatelyEqualTo(0)) ? e.Point.Speed : distanceFromPrevious / ((cur.Timestamp - prev.Timestamp).TotalSeconds);

            // Converts metres per second to kilometres per hour: 10 m/s becomes 36.
            cur.Speed = s * 3.6;
        }
    }
}
