/*
 * Debounces the wrapped algorithm's match result. The reported state flips only after the inner
 * result has differed from it on calls spanning more than the required time. IsMatch and
 * IsStillMatch share this state.
 */
using System;

namespace IxvaNix.Common.Geofencing.Filters
{
    public class TimeBasedConsecutiveMatchFilter : BaseFilter
    {
        private TimeSpan _timeRequirement;
        private bool _previousState = false;
        private DateTime? _stateChangeTime;

        public TimeBasedConsecutiveMatchFilter(IDetectionAlgorithm detectionAlgorithm, TimeSpan consecutiveMatchTimeRequirement) : base(detectionAlgorithm)
        {
            _timeRequirement = consecutiveMatchTimeRequirement;
        }

        public override bool IsMatch(TripPoint curTripPoint)
        {
            return CalculateIsMatch(base.IsMatch(curTripPoint));
        }



        public override bool IsStillMatch(TripPoint curTripPoint)
        {
            return CalculateIsMatch(base.IsStillMatch(curTripPoint));
        }

        /// <summary>
        /// Example with 5 s: an inner true at 0 s starts the timer, one at 3 s keeps it, and one at
        /// 6 s exceeds 5 s, so true is reported. A false in between resets the timer. The switch
        /// happens only on a call.
        /// </summary>
        private bool CalculateIsMatch(bool currentState)
        {
            if (currentState != _previousState)
            {
                if (_stateChangeTime == null) 
                {
                    _stateChangeTime = DateTime.Now;
                }
                else if (DateTime.Now - _stateChangeTime > _timeRequirement)
                {
                    _previousState = currentState;
                    _stateChangeTime = null;
                }
            }
            else
            {
                _stateChangeTime = null;
            }
            return _previousState;
        }
    }
}
