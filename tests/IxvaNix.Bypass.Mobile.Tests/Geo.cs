using System;
using IxvaNix.Common.Geofencing;
using IxvaNix.Common.Gis;

namespace IxvaNix.Bypass.Mobile.Tests
{
    /// <summary>
    /// Places points by metres north and east of one origin, and builds trip points the way the
    /// app does: speeds in km/h, timestamps from the wall clock.
    /// </summary>
    static class Geo
    {
        public const double Lat0 = 45.0;
        public const double Lon0 = -93.0;
        // One degree of arc on the library's sphere (radius 6378137 m).
        const double MetresPerDegree = 111319.49079327358;

        public static GisPosition At(double north, double east)
        {
            return new GisPosition(Lat0 + north / MetresPerDegree, Lon0 + east / (MetresPerDegree * Math.Cos(Lat0 * Math.PI / 180)));
        }

        public static TripPoint Trip(double north, double east, double bearing = 0, double kmh = 50)
        {
            var p = At(north, east);
            return new TripPoint { Timestamp = DateTime.Now, Latitude = p.Latitude, Longitude = p.Longitude, Bearing = bearing, Speed = kmh, AvgSpeed = kmh };
        }
    }
}
