using System.Collections.Generic;
using IxvaNix.Common.Gis;
using IxvaNix.Common.Gis.Calculations;

namespace IxvaNix.Common.Geofencing.Helpers
{
    /// <summary>
    /// Builds and searches a segment tree so a position is matched against few segments instead of
    /// all of them.
    /// </summary>
    public class PolylineHelper
    {
        /// <summary>
        /// Creates a binary tree with each node containing a line segment to reduce checks.
        /// </summary>
        /// <param name="polylinePoints"></param>
        /// <param name="distanceThresholdMeters"></param>
        /// <returns></returns>
        public static PolylineNode CreateBinaryTree(IList<GisPosition> polylinePoints, int distanceThresholdMeters)
        {
            return PolylineNodeBuilder.CreateNode(ConvertPointsToLines(polylinePoints), distanceThresholdMeters);
        }

        /// <summary>
        /// Converts polyline points into individual line segments.
        /// This leverages the GisLine math functions
        /// Example: (point1,point2,point3,point4,point5) becomes (point1-point2,point2-point3,point3-point4,point4-point5)
        /// </summary>
        /// <param name="polylinePoints"></param>
        /// <returns></returns>
        public static IList<GisLine> ConvertPointsToLines(IList<GisPosition> polylinePoints)
        {
            IList<GisLine> convertedLines = new List<GisLine>();

            // Gives n-1 segments for n points; 0 or 1 points give an empty list.
            for (int i = 0; i < polylinePoints.Count - 1; i++)
            {
                convertedLines.Add(new GisLine(polylinePoints[i], polylinePoints[i + 1]));
            }

            return convertedLines;
        }

        /// <summary>
        /// The search starts from the given node, usually the last match, and climbs toward the
        /// root when the position is outside that node's corridor.
        /// </summary>
        public static PolylineNode FindMatchingNode(GisPosition position, PolylineNode startingNode)
        {
            return CheckNode(position, startingNode, null);
        }

        static PolylineNode CheckChildren(GisPosition position, PolylineNode parent, PolylineNode previouslyChecked = null)
        {
            if (parent.LeftNode == null)
            {
                return parent;
            }

            var matchingNode = FindClosestMatchingNode(
                position,
                parent.LeftNode == previouslyChecked ? parent.RightNode : parent.LeftNode,
                parent.RightNode == previouslyChecked ? parent.LeftNode : parent.RightNode
            );

            // The search descends into the closer child whose corridor contains the position,
            // skipping the child we came up from. If no other child matches, it gives
            // null so the caller moves up again.
            return matchingNode == null || matchingNode == previouslyChecked ? null : CheckChildren(position, matchingNode);
        }

        // recurisivly checks nodes until the closest one is found
        static PolylineNode CheckParent(GisPosition position, PolylineNode child)
        {
            return CheckNode(position, child.ParentNode, child);
        }

        /// <summary>
        /// Returns null once the search climbs past the root with no match.
        /// </summary>
        static PolylineNode CheckNode(GisPosition position, PolylineNode target, PolylineNode previouslyCheckedNode)
        {
            if (target == null)
            {
                return null;
            }

            // check parent first
            if (FindClosestMatchingNode(position, target) == null)
            {
                return CheckParent(position, target);
            }

            var matchingNode = CheckChildren(position, target, previouslyCheckedNode);

            return matchingNode ?? CheckParent(position, target);
        }

        /// <summary>
        /// Picks the node with the smallest distance that also lies within its own MaxDistance. A
        /// leaf is ignored when the foot falls off its segment; a chord counts its endpoint distance.
        /// </summary>
        static PolylineNode FindClosestMatchingNode(GisPosition position, params PolylineNode[] nodes)
        {
            var closestNode = default(PolylineNode);
            // The start value is int.MaxValue, so distances of 2^31 m or more can never match.
            var temp = (double)int.MaxValue;

            for (int i = 0; i < nodes.Length; i++)
            {
                var node = nodes[i];
                var distance = 0d;
                if ((Derived.GetDistanceToLineSegment(node.Line, position, out distance) || node.LeftNode != null) &&
                    distance <= node.MaxDistance &&
                    distance < temp)
                {
                    closestNode = node;
                    temp = distance;
                }
            }
            return closestNode;
        }
    }
}
