/*
 * Matches while the trip point is strictly closer to the center than Radius, in the units of
 * Derived.GetDistance that GeofenceManager compares with 65000 for 65 km. Entry also needs the
 * guards to pass; exit uses distance alone, so a failing guard cannot end a visit.
 */
using IxvaNix.Common.Geofencing.Guards;

namespace IxvaNix.Common.Geofencing.Geofences
{
    using Gis = IxvaNix.Common.Gis.Calculations;

    public class Circle : GeolocationTrigger
    {
        public double Radius { get; set; }

        public Circle(double radius, double lat, double lon, params Guard[] entranceGuards) : base(lat, lon, entranceGuards)
        {
            Radius = radius;
        }

        protected override bool OnIsMatch(TripPoint curTripPoint)
        {
            return IsInsideCircle(curTripPoint);
        }

        protected override bool OnIsStillMatch(TripPoint curTripPoint)
        {
            return IsInsideCircle(curTripPoint);
        }

        bool IsInsideCircle(TripPoint curTripPoint)
        {
            return Gis.Derived.GetDistance(curTripPoint.ToGisPosition(), _target) < Radius;
        }
    }
}
