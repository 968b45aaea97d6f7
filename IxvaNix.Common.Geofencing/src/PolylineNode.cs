/*
 * Holds one node of a polyline tree: a leaf owns one segment, and an internal node owns a chord
 * over its children. A null LeftNode marks a leaf, and a null ParentNode marks the root, where
 * PolylineHelper's upward search stops.
 */
using IxvaNix.Common.Gis;
using IxvaNix.Common.Gis.Calculations;

namespace IxvaNix.Common.Geofencing
{
    public class PolylineNode
    {
        public PolylineNode ParentNode { get; set; }
        public PolylineNode LeftNode { get; set; }
        public PolylineNode RightNode { get; set; }
        public GisLine Line { get; set; }
        public double MaxDistance { get; set; }
        public double Bearing { get; set; }

        public PolylineNode(PolylineNode leftNode, PolylineNode rightNode, GisLine line, double maxDistance)
        {
            LeftNode = leftNode;
            RightNode = rightNode;
            Line = line;
            MaxDistance = maxDistance;
            CalculateBearing();
        }

        public PolylineNode(GisLine gisLine, double maxDistance)
        {
            Line = gisLine;
            MaxDistance = maxDistance;
            CalculateBearing();
        }

        void CalculateBearing()
        {
            // Computed once at construction, so assigning Line later leaves Bearing unchanged.
            Bearing = Derived.GetBearing(Line.StartPosition, Line.EndPosition);
        }
    }
}
