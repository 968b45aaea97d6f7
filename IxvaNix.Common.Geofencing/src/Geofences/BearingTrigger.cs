/*
 * Matches on the trip point's reported heading: its Bearing goes with Bearing and MaxBearing to
 * Gis.Angle.IsAngleInRange, and entry and exit share that test. Entry also needs every guard to
 * pass, while exit ignores guards. The latitude and longitude play no part in the heading test;
 * GeofenceManager uses them for its 65 km nearby filter.
 */
using IxvaNix.Common.Geofencing.Guards;

namespace IxvaNix.Common.Geofencing.Geofences
{
    using Gis = IxvaNix.Common.Gis.Calculations;

    public class BearingTrigger : GeolocationTrigger
    {
        /// <summary>
        /// The current direction
        /// </summary>
        public double Bearing { get; set; }
        public double MaxBearing { get; set; }

        public BearingTrigger(double latitude, double longitude, double bearing, double maxBearing, params Guard[] guards) : base(latitude, longitude, guards)
        {
            Bearing = bearing;
            MaxBearing = maxBearing;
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
            return Gis.Angle.IsAngleInRange(tripPoint.Bearing, Bearing, MaxBearing);
        }
    }
}
