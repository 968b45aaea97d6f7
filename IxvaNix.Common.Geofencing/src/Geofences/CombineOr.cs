/*
 * Enters when either child matches, trying fence1 first, and records in Fence1Trigger and
 * Fence2Trigger which branch matched, so exit is judged by that branch alone. The position comes
 * from trigger1, and the entrance guards run before either child.
 */
using IxvaNix.Common.Geofencing.Guards;

namespace IxvaNix.Common.Geofencing.Geofences
{
    public class CombineOr : GeolocationTrigger
    {
        public bool Fence1Trigger { get; set; }
        public bool Fence2Trigger { get; set; }

        public GeolocationTrigger fence1 { get; set; }
        public GeolocationTrigger fence2 { get; set; }

        public CombineOr(GeolocationTrigger trigger1, GeolocationTrigger trigger2, params Guard[] entranceGuards) : base(trigger1.Latitude, trigger1.Longitude, entranceGuards)
        {
            fence1 = trigger1;
            fence2 = trigger2;
        }

        protected override bool OnIsMatch(TripPoint curTripPoint)
        {
            // Once fence1 matches, fence2.IsMatch is not called, so fence1 wins whenever both
            // would match.
            if (fence1.IsMatch(curTripPoint))
            {
                Fence1Trigger = true;
                Fence2Trigger = false;
                return true;
            }
            if (fence2.IsMatch(curTripPoint))
            {
                Fence2Trigger = true;
                Fence1Trigger = false;
                return true;
            }
            // This path sets neither flag, so both keep the values from the last match, and
            // OnIsStillMatch goes on reading them.
            return false;
        }
        protected override bool OnIsStillMatch(TripPoint curTripPoint)
        {
            // Each match clears the other branch's flag, so exit is judged by the branch that
            // last matched. With neither flag set, the result is false.
            if (Fence1Trigger)
            {
                return fence1.IsStillMatch(curTripPoint);
            }
            else if (Fence2Trigger)
            {
                return fence2.IsStillMatch(curTripPoint);
            }
            return false;
        }
    }
}
