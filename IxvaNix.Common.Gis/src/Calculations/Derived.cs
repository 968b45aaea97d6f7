/*
 * Forwards angle, bearing, distance, destination, midpoint and segment-distance calls to Angle,
 * Geographic and Geocentric. It adds two conveniences: projecting from a position along its own
 * Heading, and unpacking a GisLine into its two endpoints.
 */
namespace IxvaNix.Common.Gis.Calculations
{
    public static class Derived
    {
        public static bool IsAngleInRange(double alpha, double beta, double maxDifferenceInDegrees)
        {
            return Angle.IsAngleInRange(alpha, beta, maxDifferenceInDegrees);
        }

        public static double GetBearing(GisPosition alpha, GisPosition beta)
        {
            return Geographic.GetBearing(alpha, beta);
        }

        public static double GetDistance(GisPosition alpha, GisPosition beta)
        {
            return Geographic.GetDistance(alpha, beta);
        }

        public static GisPosition GetDestinationPoint(GisPosition alpha, double brng, double d)
        {
            return Geographic.GetDestinationPoint(alpha, brng, d);
        }

         public static GisPosition GetDestinationPointFromPositionBearing(GisPosition alpha, double d)
        {
            // Heading is read as a bearing in degrees; a position built from latitude and
            // longitude alone carries Heading -1.
            return GetDestinationPoint(alpha, alpha.Heading, d);
        }
        
        public static GisPosition GetMidpointFromTwoCoordinates(GisPosition start, GisPosition end)
        {
           return Geographic.GetMidpoint(start, end);

        }
        
        /// <summary>
        /// Returns true when the perpendicular foot lies on the segment; otherwise distance is to
        /// the nearer endpoint. Distance is always in meters.
        /// </summary>
        public static bool GetDistanceToLineSegment(GisLine line, GisPosition point, out double distance)
        {
            return Geocentric.GetDistanceToLineSegment(line.StartPosition, line.EndPosition, point, out distance);
        }
        
        
    }
}
