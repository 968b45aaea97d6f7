/*
 * Pairs a start and end GisPosition as a segment, which Derived hands to Geocentric for
 * point-to-segment distance.
 */
namespace IxvaNix.Common.Gis
{
    public class GisLine
    {
        public GisPosition StartPosition { get; set; }
        public GisPosition EndPosition { get; set; }

        public GisLine(GisPosition startPosition, GisPosition endPosition)
        {
            StartPosition = startPosition;
            EndPosition = endPosition;
        }
    }
}
