/*
 * Builds a geofencing TripPoint from a trip's significant current point, taking the average speed
 * from the trip itself and all other fields from that point.
 */
using IxvaNix.Bypass.Mobile.Core.Models;
using TripPoint = IxvaNix.Common.Geofencing.TripPoint;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers
{
    public static class CurrentTripExtensions
    {
        public static TripPoint ToCurrentGeofenceTripPoint(this CurrentTrip currentTrip)
        {
            // Returns null instead of throwing when either the trip or its significant point is
            // missing, so callers must check the result.
            if (currentTrip == null || currentTrip.SignificantCurrentPoint == null)
                return null;

            return new TripPoint
            {
                Latitude = currentTrip.SignificantCurrentPoint.Latitude,
                Longitude = currentTrip.SignificantCurrentPoint.Longitude,
                Bearing = currentTrip.SignificantCurrentPoint.Bearing,
                AvgSpeed = currentTrip.AverageSpeed,
                Speed = currentTrip.SignificantCurrentPoint.Speed,
                Timestamp = currentTrip.SignificantCurrentPoint.Timestamp
            };
        }
    }
}
