using System;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Helpers
{
    public static class GeolocationExtensions
    {
        private const double Tolerance = 0.000001;

        /// <summary>
        /// True when the two values differ by less than a millionth, about 0.1 m in latitude.
        /// </summary>
        public static bool LatLngIsApproximatelyEqualTo(this double value, double other)
        {
            return Math.Abs(value - other) < Tolerance;
        }

        /// <summary>
        /// The bearing in degrees of one of the 16 compass points, 22.5 degrees apart from N = 0.
        /// </summary>
        public static double GetBearingFromDirection(this DirectionOfTravel direction)
        {
            return (int)direction * 22.5;
        }
    }
}
