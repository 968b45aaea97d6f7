/*
 * Builds a polyline's search tree by halving the segment list until each leaf holds one segment.
 * Each internal node stores the chord from its left child's start to its right child's end. Its
 * corridor width is the farthest inner vertex from that chord plus the threshold.
 */
using System.Collections.Generic;
using IxvaNix.Common.Gis;
using IxvaNix.Common.Gis.Calculations;
using System.Linq;

namespace IxvaNix.Common.Geofencing.Helpers
{
	internal static class PolylineNodeBuilder
	{
		public static PolylineNode CreateNode(IEnumerable<GisLine> lines, int distanceThresholdMeters)
		{
			var count = lines.Count();
			if (count == 0)
			{
				throw new System.ArgumentException("At least one segment is required.", nameof(lines));
			}
			if (count == 1)
			{
				return new PolylineNode(lines.First(), distanceThresholdMeters);
			}

			// Integer halving gives the left side the smaller share, so five segments split into
			// two and three.
			var half = count / 2;
			var firstHalf = lines.Take(half);
			var secondHalf = lines.Skip(half).Take(count - half);

			var leftNode = CreateNode(firstHalf, distanceThresholdMeters);
			var rightNode = CreateNode(secondHalf, distanceThresholdMeters);

			var line = new GisLine(leftNode.Line.StartPosition, rightNode.Line.EndPosition);
			var farthestDistance = FindFurthestPointInPolyline(line, lines, distanceThresholdMeters);
			var newNode = new PolylineNode(leftNode, rightNode, line, farthestDistance);
			leftNode.ParentNode = rightNode.ParentNode = newNode;

			return newNode;
		}

		static double FindFurthestPointInPolyline(GisLine targetLine, IEnumerable<GisLine> polyline, int distanceThresholdMeters)
		{
			var maxDistance = 0d;
			// The first segment's start is the chord's own start, so it is skipped: for segments
			// A-B, B-C and C-D, the chord A-D is measured against B and C.
			foreach (var line in polyline.Skip(1))
			{
				var point = line.StartPosition;
				Derived.GetDistanceToLineSegment(targetLine, point, out var temp);
				if (temp > maxDistance)
				{
					maxDistance = temp;
				}
			}
			return maxDistance + distanceThresholdMeters;
		}
	}
}
