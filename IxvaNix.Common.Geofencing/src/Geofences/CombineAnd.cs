/*
 * Joins two triggers so both must match to enter, with OnlyExitCheck choosing which of them
 * decides exit. The combined trigger takes its position from trigger1, and that is the position
 * GeofenceManager's 65 km filter sees. Its own guards run before either child, and each child's
 * guards then run inside that child's IsMatch.
 */
using IxvaNix.Common.Geofencing.Guards;

namespace IxvaNix.Common.Geofencing.Geofences
{
    public class CombineAnd : GeolocationTrigger
    {
        public GeolocationTrigger Trigger1 { get; set; }
        public GeolocationTrigger Trigger2 { get; set; }
        public int OnlyExitCheck { get; set; } = 0;

        public CombineAnd(GeolocationTrigger trigger1, GeolocationTrigger trigger2, params Guard[] entranceGuards) : base(trigger1.Latitude, trigger1.Longitude, entranceGuards)
        {
            Trigger1 = trigger1;
            Trigger2 = trigger2;
        }

        // overload to accept an OnlyExitCheck value
        public CombineAnd(GeolocationTrigger trigger1, GeolocationTrigger trigger2, int onlyExitCheck, params Guard[] guards)
            : base(trigger1.Latitude, trigger1.Longitude, guards)
        {
            Trigger1 = trigger1;
            Trigger2 = trigger2;
            OnlyExitCheck = onlyExitCheck;
        }

        protected override bool OnIsMatch(TripPoint curTripPoint)
        {
            // The && short-circuits, so Trigger2.IsMatch is not called when Trigger1 fails, and a
            // stateful Trigger2 is not updated on those points.
            return Trigger1.IsMatch(curTripPoint)
                && Trigger2.IsMatch(curTripPoint);
        }

        protected override bool OnIsStillMatch(TripPoint curTripPoint)
        {
            switch (OnlyExitCheck)
            {
                case 1:
                    return Trigger1.IsStillMatch(curTripPoint);
                case 2:
                    return Trigger2.IsStillMatch(curTripPoint);
                default:
                    return Trigger1.IsStillMatch(curTripPoint)
                        && Trigger2.IsStillMatch(curTripPoint);
            }
        }
    }
}
