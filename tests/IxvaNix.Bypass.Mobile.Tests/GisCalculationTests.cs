using IxvaNix.Common.Gis;
using IxvaNix.Common.Gis.Calculations;
using Xunit;

namespace IxvaNix.Bypass.Mobile.Tests
{
    /// <summary>
    /// Reference figures: Land's End 50°03′59″N 005°42′53″W to John o' Groats 58°38′38″N
    /// 003°04′12″W, initial bearing 009°07′11″, midpoint 54°21′44″N 004°31′50″W, 968.9 km on a
    /// 6371 km sphere (969.94 km on the library's 6378.137 km one).
    /// </summary>
    public class GisCalculationTests
    {
        static readonly GisPosition LandsEnd = new GisPosition(50.066389, -5.714722);
        static readonly GisPosition JohnOGroats = new GisPosition(58.643889, -3.07);

        [Fact]
        public void GeocentricRoundTripKeepsTheLatitude()
        {
            var position = new GisPosition(45.0, -93.0);
            var xyz = position.CortesianPosition;
            var back = new GisPosition(xyz.X, xyz.Y, xyz.Z);
            Assert.Equal(45.0, back.Latitude, 6);
            Assert.Equal(-93.0, back.Longitude, 6);
        }

        [Fact]
        public void DistanceIsTheGreatCircleLength()
        {
            // A quarter of the equator on the 6378.137 km sphere: 6378137 × π / 2 = 10018754.17 m.
            Assert.Equal(10018754.17, Derived.GetDistance(new GisPosition(0, 0), new GisPosition(0, 90)), 2);
            Assert.Equal(969938.9, Derived.GetDistance(LandsEnd, JohnOGroats), 0);
        }

        [Fact]
        public void BearingIsACompassBearingFromNorth()
        {
            // 009°07′11″ is 9 + 7/60 + 11/3600 = 9.1197°.
            Assert.Equal(9.1197, Derived.GetBearing(LandsEnd, JohnOGroats), 3);
            // Due west reads 270, not -90.
            Assert.Equal(270, Derived.GetBearing(new GisPosition(0, 0), new GisPosition(0, -1)), 9);
        }

        [Fact]
        public void DestinationTravelsTheDistanceAlongTheBearing()
        {
            // 53°19′14″N 001°43′47″W, 096°01′18″, 124.8 km on a 6371 km sphere gives 53°11′18″N
            // 000°08′00″E.
            var start = new GisPosition(53.320556, -1.729722);
            // The reference distance is on a 6371 km sphere, so it is scaled by 6378137 / 6371000
            // to cover the same angle: 124.8 km becomes about 124.94 km.
            var destination = Derived.GetDestinationPoint(start, 96.021667, 124800.0 * 6378137 / 6371000);
            Assert.Equal(53.188333, destination.Latitude, 3);
            Assert.Equal(0.133333, destination.Longitude, 3);
        }

        [Fact]
        public void MidpointLiesHalfwayAlongTheGreatCircle()
        {
            var midpoint = Derived.GetMidpointFromTwoCoordinates(LandsEnd, JohnOGroats);
            Assert.Equal(54.362222, midpoint.Latitude, 3);
            Assert.Equal(-4.530556, midpoint.Longitude, 3);
        }

        [Fact]
        public void AngleDifferenceTakesTheShortWayRound()
        {
            // 350 to 10 is 20 across north, not 340.
            Assert.Equal(20, Angle.GetDifference(350, 10), 9);
            // 400 wraps to 40, which is exactly 30 from 10, so a difference equal to the range
            // still counts.
            Assert.True(Derived.IsAngleInRange(10, 370 + 30, 30));
        }
    }
}
