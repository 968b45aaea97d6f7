/*
 * Builds one detection algorithm from several by choosing, for each query, which supplied
 * algorithm answers it. The four index parameters pick entries from the params array, and each
 * query forwards to its pick. The same algorithm may serve several queries.
 */
using System;

namespace IxvaNix.Common.Geofencing.Flows
{
    public class CombinedLogicFlow : IDetectionAlgorithm
    {
        private IDetectionAlgorithm _isMatch;
        private IDetectionAlgorithm _isStillMatch;
        private IDetectionAlgorithm _isWithinRange;
        private IDetectionAlgorithm _gisPosition;

        /// <summary>
        /// Indices are zero-based positions in algorithms; e.g. (0, 1, 1, 1, a, b) answers IsMatch
        /// with a and the other three queries with b. All four indices are validated before any is
        /// read.
        /// </summary>
        public CombinedLogicFlow(int isMatchParamNumber, int isStillMatchParamNumber, int isWithinRangeParamNumber, int gisPositionParamNumber, params IDetectionAlgorithm[] algorithms)
        {
            ThrowExceptionForInvalidParamIndex("isMatchParamNumber", isMatchParamNumber, algorithms);
            ThrowExceptionForInvalidParamIndex("isStillMatchParamNumber", isStillMatchParamNumber, algorithms);
            ThrowExceptionForInvalidParamIndex("isWithinRangeParamNumber", isWithinRangeParamNumber, algorithms);
            ThrowExceptionForInvalidParamIndex("gisPositionParamNumber", gisPositionParamNumber, algorithms);

            _isMatch = algorithms[isMatchParamNumber];
            _isStillMatch = algorithms[isStillMatchParamNumber];
            _isWithinRange = algorithms[isWithinRangeParamNumber];
            _gisPosition = algorithms[gisPositionParamNumber];
        }


        public bool IsMatch(TripPoint curTripPoint)
        {
            return _isMatch.IsMatch(curTripPoint);
        }

        public bool IsStillMatch(TripPoint curTripPoint)
        {
            return _isStillMatch.IsStillMatch(curTripPoint);
        }

        public bool IsWithinRange(TripPoint curTripPoint)
        {
            return _isWithinRange.IsWithinRange(curTripPoint);
        }

        public Gis.GisPosition ToGisPosition()
        {
            return _gisPosition.ToGisPosition();
        }

        private void ThrowExceptionForInvalidParamIndex(string paramName, int index, IDetectionAlgorithm[] algorithms)
        {
            // An index equal to or past the array length, such as 2 for two algorithms, throws
            // ArgumentOutOfRangeException carrying the parameter name.
            if(index >= algorithms.Length)
            {
                throw new ArgumentOutOfRangeException(paramName);
            }
        }
    }
}
