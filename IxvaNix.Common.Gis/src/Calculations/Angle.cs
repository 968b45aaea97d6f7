/*
 * Finds the smallest angular gap between two headings in degrees and tests it against a tolerance.
 */
using System;

namespace IxvaNix.Common.Gis.Calculations
{
    public static class Angle
    {
        public static double GetDifference(double alpha, double beta)
        {
            var dif =Math.Abs(beta - alpha) % 360;
            // Example: 350 and 10 give 340, which folds to 20.
            return dif > 180 ? 360 - dif : dif;
        }

        public static bool IsAngleInRange(double alpha, double beta, double maxDifferenceInDegrees)
        {
            var difference = GetDifference(alpha, beta);
            return difference <= maxDifferenceInDegrees;
        }

    }
}
