/*
 * Throttles the wrapped algorithm. A query reaches it only when more than the delay has passed by
 * DateTime.Now since the last forwarded query; otherwise the cached result is returned. Both
 * queries share one timestamp and cache, so either may return the other's result.
 */
using System;

namespace IxvaNix.Common.Geofencing.Filters
{
    public class TimeDelayFilter : BaseFilter
    {
        private TimeSpan _delay;
        private bool _isMatch;
        private DateTime _lastGpsTimestamp;

        public TimeDelayFilter(IDetectionAlgorithm detectionAlgorithm, TimeSpan delay) : base(detectionAlgorithm)
        {
            _delay = delay;
        }

        public override bool IsMatch(TripPoint curTripPoint)
        {
            if((DateTime.Now - _lastGpsTimestamp) > _delay)
            {
                _lastGpsTimestamp = DateTime.Now;
                _isMatch = base.IsMatch(curTripPoint);
            }
            return _isMatch;
        }

        public override bool IsStillMatch(TripPoint curTripPoint)
        {
            if ((DateTime.Now - _lastGpsTimestamp) > _delay)
            {
                _lastGpsTimestamp = DateTime.Now;
                _isMatch = base.IsStillMatch(curTripPoint);
            }
            return _isMatch;
        }
    }
}
