using IxvaNix.Common.Gis;
using Xunit;

namespace IxvaNix.Bypass.Mobile.Tests
{
    public class GisCalculationTests
    {
        [Fact]
        public void GeocentricRoundTripKeepsTheLatitude()
        {
            var position = new GisPosition(45.0, -93.0);
            var xyz = position.CortesianPosition;
            var back = new GisPosition(xyz.X, xyz.Y, xyz.Z);
            Assert.Equal(45.0, back.Latitude, 6);
            Assert.Equal(-93.0, back.Longitude, 6);
        }
    }
}
