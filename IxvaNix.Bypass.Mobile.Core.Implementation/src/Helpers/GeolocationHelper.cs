using System;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Common.Gis;
using IxvaNix.Common.Gis.Calculations;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers
{
    /// <summary>
    /// Distances and bearings between two points, worked out by the Gis calculations, and the
    /// 16-point DirectionOfTravel a bearing falls in (22.5 degrees each, N = 0 at north).
    /// </summary>
    public static class GeolocationHelper
    {
        private const double MetersPerMile = 1609.344;
        private const double DegreesPerDirection = 22.5;

        public static double GetDistanceInMeters(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            return Derived.GetDistance(new GisPosition(latitude1, longitude1), new GisPosition(latitude2, longitude2));
        }

        public static double GetDistanceInMiles(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            return GetDistanceInMeters(latitude1, longitude1, latitude2, longitude2) / MetersPerMile;
        }

        /// <summary>
        /// Compass bearing in [0, 360) from the first point towards the second.
        /// </summary>
        public static double GetBearingFromPoints(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            return Derived.GetBearing(new GisPosition(latitude1, longitude1), new GisPosition(latitude2, longitude2));
        }

        /// <summary>
        /// The nearest of the 16 directions, so 350 gives N and 34 gives NE.
        /// </summary>
        public static DirectionOfTravel GetDirectionFromBearing(double bearing)
        {
            return (DirectionOfTravel)((int)Math.Round(Geographic.ToCompassBearing(bearing) / DegreesPerDirection) % 16);
        }

        public static double GetBearingFromDirection(DirectionOfTravel direction)
        {
            return direction.GetBearingFromDirection();
        }
    }
}
