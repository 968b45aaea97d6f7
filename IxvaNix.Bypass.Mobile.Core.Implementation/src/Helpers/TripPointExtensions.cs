/*
 * Copies latitude, longitude, bearing, speed and timestamp from a geofencing TripPoint into the
 * core model TripPoint; average speed is not copied.
 */
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers
{
    public static class TripPointExtensions
    {
        public static TripPoint ToCoreTripPoint(this Common.Geofencing.TripPoint geoTripPoint)
        {
            return new TripPoint
            {
                Latitude = geoTripPoint.Latitude,
                Longitude = geoTripPoint.Longitude,
                Bearing = geoTripPoint.Bearing,
                Speed = geoTripPoint.Speed,
                Timestamp = geoTripPoint.Timestamp
            };
        }
    }
}
