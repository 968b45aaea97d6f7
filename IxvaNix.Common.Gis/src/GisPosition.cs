/*
 * Holds one location either as geodetic latitude and longitude in degrees or as a unit Cartesian
 * vector, and derives the other form lazily on first read. Each derived value is cached in a
 * nullable field. Degrees feed radians, radians feed geocentric latitude, and that with longitude
 * yields the vector. In the other direction, the vector's Z and its Y/X give radians, then
 * degrees. Setting Latitude or Longitude does not clear cached radians or vectors, so those values
 * should be set before any derived property is read.
 */
using System;
using IxvaNix.Common.Gis.Helpers;

namespace IxvaNix.Common.Gis
{
    public class GisPosition
    {
        /// <summary>
        /// A null field means the value has not been set or computed yet.
        /// </summary>
        private double? _latitude;
        private double? _longitude;
        private double? _radiansLatitude;
        private double? _radiansLongitude;
        private CortesianPosition _cortesianPosition;
        private double? _geocentricLatitude;

        public GisPosition(){}
        
        public GisPosition(CortesianPosition p)
        {
            _cortesianPosition = p;
        }

        public GisPosition(double x, double y, double z) : this(new CortesianPosition(x,y,z))
        {
        }
        

        /// <summary>
        /// The timestamp is set to now and every metadata field is filled with -1.
        /// </summary>
        public GisPosition(double latitude, double longitude) : this(DateTimeOffset.Now, latitude, longitude, -1, -1, -1, -1, -1) { }

        public GisPosition(DateTimeOffset timestamp, double latitude, double longitude, double altitude,
            double altitudeAccuracy, double accuracy, double heading, double speed)
        {
            Timestamp = timestamp;
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
            AltitudeAccuracy = altitudeAccuracy;
            Accuracy = accuracy;
            Heading = heading;
            Speed = speed;
        }

        public DateTimeOffset Timestamp { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double AltitudeAccuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }

        public double Latitude
        {
            // With only a vector stored, this reads through RadiansLatitude, which recovers the
            // value from CortesianPosition.
            get { return LazyLoad(ref _latitude, () => Helpers.Convert.ToDegrees(RadiansLatitude)); }
            set { _latitude = value; }
        }

        public double Longitude
        {
            get { return LazyLoad(ref _longitude, () => Helpers.Convert.ToDegrees(RadiansLongitude)); }
            set { _longitude = value; }
        }

        public double RadiansLatitude
        {
            get { return LazyLoad(ref _radiansLatitude, GetRadiansLatitude); }
        }

        public double RadiansLongitude
        {
            get { return LazyLoad(ref _radiansLongitude, GetRadiansLongitude); }
        }

        public CortesianPosition CortesianPosition
        {
            // The ?? assignment caches the vector on its first read.
            get { return _cortesianPosition ?? (_cortesianPosition = Helpers.Convert.ToGeocentricXYZ(RadiansLongitude, GeocentricLatitude)); }
            set { _cortesianPosition = value; }
        }

        public double GeocentricLatitude => LazyLoad(ref _geocentricLatitude, () => Helpers.Convert.ToGeocentricLatitude(RadiansLatitude));

        /// <summary>
        /// Runs valueFactory only while val is null and stores the result through the ref, so later
        /// reads return the cached value.
        /// </summary>
        private static double LazyLoad(ref double? val, Func<double> valueFactory)
        {
            return (double)(val ?? (val = valueFactory()));
        }
        
        private double GetRadiansLatitude()
        {
            // A stored degree latitude is converted directly; otherwise the latitude comes from
            // the vector's Z.
            if (_latitude.HasValue)
                return Helpers.Convert.ToRadians(Latitude);

            // assume m_EllipsoidalHeight == zero for geocentric latitude
            return Helpers.Convert.ToGeographicLatitude(Helpers.Convert.ToGeocentricLatitudeFromZ(CortesianPosition.Z));
        }

        private double GetRadiansLongitude()
        {
            if (_longitude.HasValue)
                return Helpers.Convert.ToRadians(Longitude);

            return Helpers.Convert.ToGeographicLongitude(CortesianPosition.Y, CortesianPosition.X);
        }
    }
}
