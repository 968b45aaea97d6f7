namespace IxvaNix.Common.Gis.Helpers
{
    /// <summary>
    /// Earth equatorial radius in meters and WGS84 inverse flattening, both used by Convert.
    /// </summary>
    public static class Constants
    {
        public const double EarthRadius = 6378137.0;
        public const double WGS84 = 298.257223563;
    }
}
