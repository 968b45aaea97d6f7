/*
 * Matches on the direction from the current trip point to this trigger's own position, computed by
 * Derived.GetBearing, rather than on the reported heading. That bearing is tested against Bearing
 * with MaxBearing through Gis.Angle.IsAngleInRange. Entry and exit share the test, though only
 * entry also checks the guards.
 */
using IxvaNix.Common.Geofencing.Guards;

namespace IxvaNix.Common.Geofencing.Geofences
{
    using Gis = IxvaNix.Common.Gis.Calculations;

    /// <summary>
    /// Trigger that calculates the bearing dynamically
    /// </summary>
    public class CalculatedBearingTrigger : GeolocationTrigger
    {
        public double MaxBearing { get; set; }
        public double Bearing { get; set; }

        public CalculatedBearingTrigger(double latitude, double longitude, double bearing, double maxBearing, params Guard[] guards) : base(latitude, longitude, guards)
        {
            MaxBearing = maxBearing;
            Bearing = bearing;
        }

        protected override bool OnIsMatch(TripPoint curTripPoint)
        {
            return IsBearingInRange(curTripPoint);
        }

        protected override bool OnIsStillMatch(TripPoint curTripPoint)
        {
            return IsBearingInRange(curTripPoint);
        }

        bool IsBearingInRange(TripPoint tripPoint)
        {
            // _target is fixed by the constructor's coordinates, so later changes to Latitude or
            // Longitude do not move it.
            return Gis.Angle.IsAngleInRange(Gis.Derived.GetBearing(tripPoint.ToGisPosition(), _target), Bearing, MaxBearing);
        }
    }
}
