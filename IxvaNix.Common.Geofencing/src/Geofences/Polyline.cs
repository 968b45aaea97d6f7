using IxvaNix.Common.Gis;
using GisCalcs = IxvaNix.Common.Gis.Calculations;
using IxvaNix.Common.Geofencing.Helpers;

namespace IxvaNix.Common.Geofencing.Geofences
{
    /// <summary>
    /// Trigger based on a series of binary trees grouped together to define a line. Each node of the binary tree is derived from polyline
    /// points, which PolylineHelper helps convert to line segments. The combination of binary trees and line segments helps to minimize
    /// checks as opposed to cycling thru every point.
    /// </summary>
    public class Polyline : GeolocationTrigger
    {
        /// <summary>
        /// Maximum allowed difference in degrees between the segment bearing and the vehicle
        /// heading.
        /// </summary>
        const double MaxBearingDifferenceThreshold = 30.0f;
        GisPosition[] _polyline;
        int _distanceThreshold;
        bool _buildingNodes;

        // root node of the binary tree
        PolylineNode _rootNode;

        // tracking two uses - identify which node is currently containing the device and monitoring if building nodes is finished
        PolylineNode _refNode;

        public Polyline(double centerLatitude, double centerLongitude, int distanceThreshold, GisPosition[] polyline)
            : base(centerLatitude, centerLongitude, null)
        {
            _polyline = polyline;
            _distanceThreshold = distanceThreshold;
        }

        protected override bool OnIsMatch(TripPoint curTripPoint)
        {
            return CheckIsMatch(curTripPoint);
        }

        protected override bool OnIsStillMatch(TripPoint curTripPoint)
        {
            return CheckIsMatch(curTripPoint);
        }

        bool CheckIsMatch(TripPoint curTripPoint)
        {
            // Plain flag, so a call made while the tree is being built just reports no match.
            if (_buildingNodes)
            {
                return false;
            }

            // The tree is built lazily on the first check, since building scans every segment.
            if (_refNode == null)
            {
                _buildingNodes = true;
                _rootNode = _refNode = PolylineHelper.CreateBinaryTree(_polyline, _distanceThreshold);
                _buildingNodes = false;
            }

            // If we match a line segment, and the bearing is within 30 (MaxBearingDifference) determined to be a match
            var matchingNode = PolylineHelper.FindMatchingNode(curTripPoint.ToGisPosition(), _refNode);
            if (matchingNode != null &&
                GisCalcs.Derived.IsAngleInRange(matchingNode.Bearing, curTripPoint.Bearing, MaxBearingDifferenceThreshold))
            {
                // Remembering the matched leaf lets the next search start locally. On a miss the
                // search restarts from the root.
                _refNode = matchingNode;
                return true;
            }

            _refNode = _rootNode;
            return false;
        }
    }
}
