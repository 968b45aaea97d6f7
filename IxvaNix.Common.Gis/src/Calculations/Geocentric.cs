/*
 * Measures how far a point lies from a great-circle segment by working with unit vectors. Cross
 * products give great-circle normals, and atan2 of cross length over dot gives central angles in
 * radians, which are scaled to meters only at the end. The public overload converts each
 * GisPosition through its CortesianPosition and hands off to the private vector routine.
 */
using System;
using IxvaNix.Common.Gis.Calculations;

// ReSharper disable once CheckNamespace

namespace IxvaNix.Common.Gis.Calculations
{
    public static class Geocentric
    {
        public static bool GetDistanceToLineSegment(GisPosition lineStart, GisPosition lineEnd, GisPosition crossTrack, out double distance)
        {
            return GetDistanceToLineSegment(lineStart.CortesianPosition, lineEnd.CortesianPosition, crossTrack.CortesianPosition, out distance);
        }

        /// <summary>
        /// Crossing the normals of the two great circles gives one of the two opposite points where
        /// the circles meet.
        /// </summary>
        private static CortesianPosition GetIntersection(CortesianPosition geo1, CortesianPosition geo2, CortesianPosition geo3, CortesianPosition geo4)
        {
            var i1 = CrossNormalize(geo1, geo2);
            var i2 = CrossNormalize(geo3, geo4);
            return CrossNormalize(i1, i2);
        }
        
        private static CortesianPosition Scale(CortesianPosition a, double s)
        {
            var x = a.X * s;
            var y = a.Y * s;
            var z = a.Z * s;

            return new CortesianPosition(x, y, z);
        }


        private static CortesianPosition GetAntipode(CortesianPosition a)
        {
            return Scale(a, -1);
        }

        
        
        /// <summary>
        /// Dividing by the cross product's length keeps the result unit length; parallel or
        /// identical inputs make that length zero.
        /// </summary>
        private static CortesianPosition CrossNormalize(CortesianPosition a, CortesianPosition b)
        {
            var x = a.Y * b.Z - a.Z * b.Y;
            var y = a.Z * b.X - a.X * b.Z;
            var z = a.X * b.Y - a.Y * b.X;

            var d = Math.Sqrt(x * x + y * y + z * z);
            return new CortesianPosition(x / d, y / d, z / d);
        }
        
        private static double GetCrossLength(CortesianPosition a, CortesianPosition b)
        {
            var x = a.Y * b.Z - a.Z * b.Y;
            var y = a.Z * b.X - a.X * b.Z;
            var z = a.X * b.Y - a.Y * b.X;

            return Math.Sqrt(x * x + y * y + z * z);
        }

        /// <summary>
        /// Central angle in radians; atan2 of sine over cosine stays accurate for both nearly equal
        /// and nearly opposite vectors.
        /// </summary>
        private static double GetDistance(CortesianPosition a, CortesianPosition b)
        {
            var d = GetCrossLength(a, b);
            var e = GetDot(a, b);
            return Math.Atan2(d, e);
        }

        private static double GetDot(CortesianPosition a, CortesianPosition b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }
        
        
        
        
        private static bool GetDistanceToLineSegment(CortesianPosition lineStart, CortesianPosition lineEnd, CortesianPosition crossTrack, out double distance)
        {
            // gca is the normal of the segment's great circle. The circle through crossTrack and
            // that normal crosses the segment's circle at right angles, so their intersection is
            // the foot of the perpendicular from crossTrack.
            var gca = CrossNormalize(lineStart, lineEnd);
            var intersect = GetIntersection(lineStart, lineEnd, crossTrack, gca);

            var a = GetDistance(lineStart, lineEnd);
            var b = GetDistance(lineStart, intersect);
            var c = GetDistance(lineEnd, intersect);

            // The foot lies on the segment when neither endpoint is farther from it than the
            // segment's own length a.
            if (a >= b && a >= c)
            {
                var distanceInRadians = GetDistance(crossTrack, intersect);
                distance = Helpers.Convert.ToMeters(distanceInRadians);
                return true;
            }

            // Two great circles meet at two opposite points, so the antipode gets the same
            // on-segment test.
            intersect = GetAntipode(intersect);
            b = GetDistance(lineStart, intersect);
            c = GetDistance(lineEnd, intersect);
            if (a >= b && a >= c)
            {
                var distanceInRadians = GetDistance(crossTrack, intersect);
                distance = Helpers.Convert.ToMeters(distanceInRadians);
                return true;
            }
            // Neither candidate foot is on the segment, so the nearer endpoint gives the distance
            // and false is returned.
            var d = GetDistance(lineStart, crossTrack);
            var e = GetDistance(lineEnd, crossTrack);

            distance = Helpers.Convert.ToMeters(Math.Min(d, e));

            return false;
        }
    }    
}
