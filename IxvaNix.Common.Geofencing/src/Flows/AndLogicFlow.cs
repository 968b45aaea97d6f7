/*
 * Combines two algorithms so a point matches only when both match. Range checks and position come
 * from just one of them, chosen at construction, with the first as the default.
 */
namespace IxvaNix.Common.Geofencing.Flows
{
    public class AndLogicFlow : IDetectionAlgorithm
    {
        private IDetectionAlgorithm _detectionAlgorithm1;
        private IDetectionAlgorithm _detectionAlgorithm2;
        /// <summary>
        /// True routes IsWithinRange and ToGisPosition to the first algorithm, false to the second.
        /// </summary>
        private bool _useFirstForRangeAndPosition;

        public AndLogicFlow(IDetectionAlgorithm detectionAlgorithm1, 
                            IDetectionAlgorithm detectionAlgorithm2, 
                            bool useFirstForRangeAndPosition = true
            )
        {
            _detectionAlgorithm1 = detectionAlgorithm1;
            _detectionAlgorithm2 = detectionAlgorithm2;
            _useFirstForRangeAndPosition = useFirstForRangeAndPosition;
        }

        public bool IsMatch(TripPoint curTripPoint)
        {
            // && short-circuits: when the first reports false, the second is not queried, so
            // stateful wrappers such as the time filters on the second are not advanced for that
            // point.
            return _detectionAlgorithm1.IsMatch(curTripPoint) && _detectionAlgorithm2.IsMatch(curTripPoint);
        }

        public bool IsStillMatch(TripPoint curTripPoint)
        {
            return _detectionAlgorithm1.IsStillMatch(curTripPoint) && _detectionAlgorithm2.IsStillMatch(curTripPoint);
        }

        public bool IsWithinRange(TripPoint curTripPoint)
        {
            if(_useFirstForRangeAndPosition)
            {
                return _detectionAlgorithm1.IsWithinRange(curTripPoint);
            }
            else
            {
                return _detectionAlgorithm2.IsWithinRange(curTripPoint);
            }
        }

        public Gis.GisPosition ToGisPosition()
        {
            if (_useFirstForRangeAndPosition)
            {
                return _detectionAlgorithm1.ToGisPosition();
            }
            else
            {
                return _detectionAlgorithm2.ToGisPosition();
            }
        }
    }
}
