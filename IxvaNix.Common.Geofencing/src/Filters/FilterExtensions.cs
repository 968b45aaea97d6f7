/*
 * Extension methods that wrap an algorithm in a time filter and return the wrapper, so filters can
 * be chained fluently; each call adds one outer layer.
 */
using System;

namespace IxvaNix.Common.Geofencing.Filters
{
    public static class FilterExtensions
    {
        public static IDetectionAlgorithm AddTimeBasedConsecutiveMatchFilter(this IDetectionAlgorithm algorithm, TimeSpan consecutiveMatchTimeRequirement)
        {
            return new TimeBasedConsecutiveMatchFilter(algorithm, consecutiveMatchTimeRequirement);
        }

        public static IDetectionAlgorithm AddTimeDelayFilter(this IDetectionAlgorithm algorithm, TimeSpan delay)
        {
            return new TimeDelayFilter(algorithm, delay);
        }
    }
}
