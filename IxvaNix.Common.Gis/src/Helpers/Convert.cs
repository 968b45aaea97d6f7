/*
 * Unit and coordinate conversions shared across the library: degrees and radians, geographic and
 * geocentric latitude on the WGS84 ellipsoid, spherical angles to a unit vector and back, and
 * central angles to and from meters along the earth radius.
 */
using System;

namespace IxvaNix.Common.Gis.Helpers
{
    public static class Convert
    {
        // Converts Degrees into Radians
        public static double ToRadians(double degrees)
        {
            return (degrees * Math.PI) / 180;
        }

        // Converts Radians into Degrees
        public static double ToDegrees(double radians)
        {
            return (radians * 180) / Math.PI;
        }

        // Converts geographic to geocentric latitude - in radians
        public static double ToGeocentricLatitude(double geographicLatitude)
        {
            const double f = 1 / Constants.WGS84; // This is equal to 0.0033528106647474805
            // C is (1−f)², the squared ratio of polar to equatorial radius; tan of geocentric
            // latitude equals C times tan of geographic latitude.
            const double C = (1 - f) * (1 - f);
            
            return Math.Atan(Math.Tan(geographicLatitude) * C);
        }

        // Converts geocentric to geographic latitude - in radians
        public static double ToGeographicLatitude(double geocentricLatitude)
        {
            const double f = 1 / Constants.WGS84;
            const double C = (1 - f) * (1 - f);
            
            // Inverse of ToGeocentricLatitude, since dividing by C undoes the scaling.
            return Math.Atan(Math.Tan(geocentricLatitude)  / C);
        }

        /// <summary>
        /// Produces a vector of radius 1, so Geocentric can read cross length and dot product as
        /// the sine and cosine of central angles.
        /// </summary>
        public static CortesianPosition ToGeocentricXYZ(double geographicLongitude, double geocentricLatitude)
        {
            var rCosLat = Math.Cos(geocentricLatitude);

            var x = rCosLat * Math.Cos(geographicLongitude);
            var y = rCosLat * Math.Sin(geographicLongitude);
            var z = Math.Sin(geocentricLatitude);

            return new CortesianPosition(x, y, z);
        }

        public static double ToGeocentricLatitudeFromZ(double z)
        {
            // Asin needs z within -1 to 1, which holds for the unit vectors built by
            // ToGeocentricXYZ.
            return Math.Asin(z);
        }
        
        public static double ToGeographicLongitude(double y, double x)
        {
            return Math.Atan2(y, x);
        }

        public static double ToMeters(double radians)
        {
            // Example: 0.001 radians gives 6378.137 meters.
            return radians * Constants.EarthRadius;
        }

        public static double FromMeters(double meters)
        {
            return meters / Constants.EarthRadius;
        }
    }
}
