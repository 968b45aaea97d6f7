namespace IxvaNix.Common.Gis
{
    /// <summary>
    /// A point on the unit sphere (geocentric x, y, z), as computed by Helpers.Convert.ToGeocentricXYZ.
    /// </summary>
    public class CortesianPosition
    {
        public CortesianPosition(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }
    }
}
