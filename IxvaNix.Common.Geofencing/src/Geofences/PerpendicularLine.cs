/*
 * Fires once the direction from the trip point to the fixed target has moved away from the
 * direction seen at the first check. The first guard-passing OnIsMatch call stores that bearing in
 * InitialBearing, and every call compares the current bearing with it, using
 * DirectionChangeBearing (default 90) as the range. OnIsStillMatch always returns false, so under
 * GeofenceManager the exit check that follows the entry check in ProcessGeofences ends the match
 * in the same call that entered it.
 */
using IxvaNix.Common.Geofencing.Guards;

namespace IxvaNix.Common.Geofencing.Geofences
{
    using Gis = IxvaNix.Common.Gis.Calculations;

    /// <summary>
    /// A <see cref="GeolocationTrigger"/> algorithm that uses a perpendicular line as the basis for the fence
    /// </summary>
    public class PerpendicularLine : GeolocationTrigger
    {
        public double InitialBearing { get; set; }
        public int DirectionChangeBearing { get; set; } = 90;
        /// <summary>
        /// Nothing clears this flag, so a re-armed fence keeps measuring against the first bearing
        /// it recorded.
        /// </summary>
        private bool _initBearingRegistered = false;

        /// <summary>
        /// Create a new <see cref="PerpendicularLine"/> with the given parameters
        /// </summary>
        public PerpendicularLine(double latitude, double longitude, params Guard[] guards) : base(latitude, longitude, guards) { }

        public PerpendicularLine(double latitude, double longitude, int directionChangeBearing,
            params Guard[] guards) : this(latitude, longitude, guards)
        {
            DirectionChangeBearing = directionChangeBearing;
        }

        protected override bool OnIsMatch(TripPoint curTripPoint)
        {
            InitialBearingRegistered(curTripPoint);

            var currentBearing = Gis.Derived.GetBearing(curTripPoint.ToGisPosition(), _target);
            if (!Gis.Angle.IsAngleInRange(InitialBearing, currentBearing, DirectionChangeBearing))
            {
                return true;
            }

            return false;
        }

        protected override bool OnIsStillMatch(TripPoint curTripPoint)
        {
            return false;
        }

        void InitialBearingRegistered(TripPoint curTripPoint)
        {
            if (!_initBearingRegistered)
            {
                InitialBearing = Gis.Derived.GetBearing(curTripPoint.ToGisPosition(), _target);
                _initBearingRegistered = true;
            }
        }
    }
}
