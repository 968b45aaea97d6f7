/*
 * Contract shared by detection algorithms, filters and flows: two match queries, a range check, a
 * position.
 */
using IxvaNix.Common.Gis;

namespace IxvaNix.Common.Geofencing
{
    public interface IDetectionAlgorithm
    {
        bool IsMatch(TripPoint curTripPoint);
        bool IsWithinRange(TripPoint curTripPoint);
        bool IsStillMatch(TripPoint curTripPoint);
        GisPosition ToGisPosition();
    }
}
