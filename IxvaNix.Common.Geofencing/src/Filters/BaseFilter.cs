/*
 * Wraps another detection algorithm and forwards all four queries to it unchanged, so a subclass
 * overrides only the queries it changes and inherits the rest. Filters can wrap other filters,
 * building chains in which each layer sees the inner layer's result.
 */
namespace IxvaNix.Common.Geofencing.Filters
{
    public abstract class BaseFilter : IDetectionAlgorithm
    {
        protected IDetectionAlgorithm _detectionAlgorithm;

        public BaseFilter(IDetectionAlgorithm detectionAlgorithm)
        {
            _detectionAlgorithm = detectionAlgorithm;
        }

        public virtual bool IsMatch(TripPoint curTripPoint)
        {
            return _detectionAlgorithm.IsMatch(curTripPoint);
        }

        public virtual bool IsStillMatch(TripPoint curTripPoint)
        {
            return _detectionAlgorithm.IsStillMatch(curTripPoint);
        }

        public virtual bool IsWithinRange(TripPoint curTripPoint)
        {
            return _detectionAlgorithm.IsWithinRange(curTripPoint);
        }

        public virtual Gis.GisPosition ToGisPosition()
        {
            return _detectionAlgorithm.ToGisPosition();
        }
    }
}
