/*
 * Spherical formulas on latitude and longitude for initial bearing, haversine distance,
 * destination point and midpoint. Angles pass through Helpers.Convert as radians, and distances
 * move between meters and radians using the earth radius constant.
 */
using System;

namespace IxvaNix.Common.Gis.Calculations
{
    public static class Geographic
    {
        public static double GetBearing(GisPosition alpha, GisPosition beta)
        {
            var y = Math.Sin(beta.RadiansLongitude - alpha.RadiansLongitude) * Math.Cos(beta.RadiansLatitude);
            var x = Math.Cos(alpha.RadiansLatitude) * Math.Sin(beta.RadiansLatitude) - Math.Sin(alpha.RadiansLatitude) * Math.Cos(beta.RadiansLatitude) * Math.Cos(beta.RadiansLongitude - alpha.RadiansLongitude);
            // Atan2 yields -180 to 180 degrees, which ToCompassBearing shifts into 0 to 360; for
            // example, due west at -90 becomes 270.
            var bearing = Helpers.Convert.ToDegrees(Math.Atan2(y, x));

            return ToCompassBearing(bearing);
        }

        public static double GetDistance(GisPosition alpha, GisPosition beta)
        {
            var dLat = Helpers.Convert.ToRadians(beta.Latitude - alpha.Latitude);
            var dLon = Helpers.Convert.ToRadians(beta.Longitude - alpha.Longitude);

            // Haversine term: the square of half the chord between the points on a unit sphere.
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(alpha.RadiansLatitude) * Math.Cos(beta.RadiansLatitude) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // 2·atan2(√a, √(1−a)) is the central angle in radians, which is then scaled by the
            // earth radius.
            return Helpers.Convert.ToMeters(2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1-a)));
        }

        public static GisPosition GetDestinationPoint(GisPosition alpha, double brng, double d)
        {
            var radDist = Helpers.Convert.FromMeters(d);
            var radBrng = Helpers.Convert.ToRadians(brng);

            var destinationLatitude = Math.Asin(Math.Sin(alpha.RadiansLatitude) * Math.Cos(radDist) + Math.Cos(alpha.RadiansLatitude) * Math.Sin(radDist) * Math.Cos(radBrng));
            // Longitude is returned as computed, without wrapping into a fixed range.
            var destinationLongitude = alpha.RadiansLongitude + Math.Atan2(Math.Sin(radBrng) * Math.Sin(radDist) * Math.Cos(alpha.RadiansLatitude), Math.Cos(radDist) - Math.Sin(alpha.RadiansLatitude) * Math.Sin(destinationLatitude));

            var lat = Helpers.Convert.ToDegrees(destinationLatitude);
            var lng = Helpers.Convert.ToDegrees(destinationLongitude);
            // The timestamp is now, altitude and accuracy fields are zero, Heading is the
            // requested bearing and Speed is copied from alpha.
            return new GisPosition(DateTimeOffset.Now, lat, lng, 0, 0, 0, brng, alpha.Speed);
        }

        public static double ToCompassBearing(double bearing)
        {
            // Adding 360 before the modulo maps negatives up, so -90 becomes 270; C# % keeps the
            // dividend's sign, so inputs below -360 stay negative.
            return (bearing + 360) % 360;
        }

        public static GisPosition GetMidpoint(GisPosition start, GisPosition end)
        {
            var lat1 = Helpers.Convert.ToRadians(start.Latitude);
            var lon1 = Helpers.Convert.ToRadians(start.Longitude);

            var lat2 = Helpers.Convert.ToRadians(end.Latitude);
            // lng2 holds the longitude difference, so the midpoint is built relative to the start
            // and lon1 is added back afterwards.
            var lng2 = Helpers.Convert.ToRadians(end.Longitude) - lon1;

            var bX = Math.Cos(lat2) * Math.Cos(lng2);
            var bY = Math.Cos(lat2) * Math.Sin(lng2);
            var lat3 = Math.Atan2(Math.Sin(lat1) + Math.Sin(lat2), Math.Sqrt((Math.Cos(lat1) + bX) * (Math.Cos(lat1) + bX) + bY * bY));
            var lon3 = lon1 + Math.Atan2(bY, Math.Cos(lat1) + bX);

            lat3 = Helpers.Convert.ToDegrees(lat3);
            lon3 = Helpers.Convert.ToDegrees(lon3);

            // Only latitude and longitude are set; the other properties keep their defaults.
            return new GisPosition {Latitude = lat3, Longitude = lon3};
        }
        
        
    }
}
