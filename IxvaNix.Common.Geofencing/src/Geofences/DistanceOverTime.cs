using System;
using System.Linq;
using IxvaNix.Common.Geofencing.Guards;

namespace IxvaNix.Common.Geofencing.Geofences
{
    using Gis = IxvaNix.Common.Gis.Calculations;

    /// <summary>
    /// A <see cref="GeolocationTrigger"/> subclass that triggers when distance is increasing or decreasing
    /// </summary>
    public class DistanceOverTime : GeolocationTrigger
    {
        private bool _checkDistanceIsIncreasing;
        private double _minTravelDistance;
        private TimeSpan _minTravelDuration;
        private TimeSpan _maxTravelDuration;
        /// <summary>
        /// Last decided result, returned whenever the current point gives no conclusive evidence.
        /// </summary>
        private bool _isMatch;

        /// <param name="latitude">Latitude of matched object, e.g. weighstation</param>
        /// <param name="longitude">Longitude of matched object, e.g. weighstation</param>
        /// <param name="checkDistanceIsIncreasing">If true, this will check for increasing distance</param>
        /// <param name="minTravelDistance">The minimum distance traveled, between two points, to make sure device has been moving.</param>
        /// <param name="minTravelDuration">The minimum time to check between checking points</param>
        /// <param name="maxTravelDuration">The maximum time to check between checking points</param>
        /// <param name="entranceGuards"></param>
        public DistanceOverTime(double latitude, double longitude, bool checkDistanceIsIncreasing, double minTravelDistance = 50, int minTravelDuration = 5000, int maxTravelDuration = 10000, params Guard[] entranceGuards) : base(latitude, longitude, entranceGuards)
        {
            _checkDistanceIsIncreasing = checkDistanceIsIncreasing;
            _minTravelDistance = minTravelDistance;
            _minTravelDuration = TimeSpan.FromMilliseconds(minTravelDuration);
            _maxTravelDuration = TimeSpan.FromMilliseconds(maxTravelDuration);
            _isMatch = false;
        }

        protected override bool OnIsMatch(TripPoint curTripPoint)
        {
            return CheckIsMatch(curTripPoint);
        }

        protected override bool OnIsStillMatch(TripPoint curTripPoint)
        {
            return CheckIsMatch(curTripPoint);
        }

        /// <summary>
        /// Compares the given trip point to one from the past. Checks distance and sets the _isMatch flag
        /// </summary>
        protected bool CheckIsMatch(TripPoint curTripPoint)
        {
            // calculate
            var tripPoint = GeofenceManager
                .TripPoints
                    .AsQueryable()
                    .Where(t => curTripPoint.Timestamp - t.Timestamp > _minTravelDuration) // filter by duration
                    .Where(t => curTripPoint.Timestamp - t.Timestamp < _maxTravelDuration) // filter by duration
                    .OrderByDescending((t) => t.Timestamp) // sort by newest first
                    .FirstOrDefault(); // get first; since sorted by newest, is the best match

            // if null, no trip point. return the previous value
            if (tripPoint == null)
            {
                return _isMatch;
            }

            var distanceOne = Gis.Derived.GetDistance(tripPoint.ToGisPosition(), _target);
            var distanceTwo = Gis.Derived.GetDistance(curTripPoint.ToGisPosition(), _target);
            var diff = distanceTwo - distanceOne;

            // check movement test
            if (Math.Abs(diff) < _minTravelDistance)
            {
                return _isMatch;
            }

            // A zero diff cannot reach here while the minimum is positive; with a minimum of 0 it
            // counts as decreasing.
            bool matched = diff > 0 ? true : false;
            return _isMatch = _checkDistanceIsIncreasing ? matched : !matched;
        }
    }
}
