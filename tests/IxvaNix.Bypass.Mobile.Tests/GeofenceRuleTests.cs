using System;
using System.Threading;
using IxvaNix.Common.Geofencing;
using IxvaNix.Common.Geofencing.Filters;
using IxvaNix.Common.Geofencing.Geofences;
using IxvaNix.Common.Geofencing.Guards;
using Xunit;
using static IxvaNix.Bypass.Mobile.Tests.Geo;

namespace IxvaNix.Bypass.Mobile.Tests
{
    public class GeofenceRuleTests
    {
        [Fact]
        public void CircleWithBearingEntersOnlyWithTheHeadingWithinTolerance()
        {
            // With a heading of 10 and a tolerance of 45, a bearing of 330 is 40° off across north
            // and matches, while 60 is 50° off and does not.
            var ramp = new CircleWithBearing(Lat0, Lon0, 10, 100, 45, new SpeedGuard(5));

            // 330 only matches if the difference is taken the short way round through north.
            Assert.True(ramp.IsMatch(Trip(0, 0, bearing: 330)));
            Assert.False(ramp.IsMatch(Trip(0, 0, bearing: 60)));
            // 300 m north lies outside the 100 m circle, so the right heading alone does not
            // enter.
            Assert.False(ramp.IsMatch(Trip(300, 0, bearing: 10)));
        }

        [Fact]
        public void CircleWithBearingExitsOnlyOnLeavingTheCircle()
        {
            var ramp = new CircleWithBearing(Lat0, Lon0, 10, 100, 45, new SpeedGuard(5));

            // Once inside, the heading no longer matters: 190 is nearly opposite and still holds
            // the match.
            Assert.True(ramp.IsStillMatch(Trip(0, 0, bearing: 190)));
            Assert.False(ramp.IsStillMatch(Trip(300, 0, bearing: 10)));
        }

        [Fact]
        public void PolylineMatchesInTheCorridorHeadingAlongEachLegOfARoadThatTurnsBack()
        {
            // North 1 km, east 200 m, back south 1 km, as on a loop ramp.
            var road = new Polyline(Lat0, Lon0, 50, new[] { At(0, 0), At(1000, 0), At(1000, 200), At(0, 200) });

            // 20 m west of the north leg, inside the 50 m corridor, heading along it.
            Assert.True(road.IsMatch(Trip(500, -20, bearing: 0)));
            Assert.True(road.IsMatch(Trip(500, 220, bearing: 180)));
            // The same spot on the south leg, heading against that leg.
            Assert.False(road.IsMatch(Trip(500, 220, bearing: 0)));
            // Midway between legs 200 m apart is 100 m from each, outside the 50 m corridor.
            Assert.False(road.IsMatch(Trip(500, 100, bearing: 180)));
        }

        [Fact]
        public void PolylineFollowsTheRoadIntoTheOtherHalfOfItsTreeNearTheFirstHalfsChord()
        {
            // North 1 km, east 300 m, back south 1 km, then east 1.2 km: the south leg runs nearer
            // the chord of the first two legs than that of the last two.
            var road = new Polyline(Lat0, Lon0, 50, new[] { At(0, 0), At(1000, 0), At(1000, 300), At(0, 300), At(0, 1500) });

            Assert.True(road.IsMatch(Trip(500, 0, bearing: 0)));
            Assert.True(road.IsMatch(Trip(1000, 150, bearing: 90)));
            // This spot is on the south leg, so the search must follow the road into the other
            // half.
            Assert.True(road.IsMatch(Trip(900, 300, bearing: 180)));
        }

        [Fact]
        public void FilteredPolylineMatchesOnlyAfterTheConsecutiveTimeAndTheDelay()
        {
            var road = new Polyline(Lat0, Lon0, 50, new[] { At(0, 0), At(1000, 0) })
                .AddTimeBasedConsecutiveMatchFilter(TimeSpan.FromMilliseconds(200))
                .AddTimeDelayFilter(TimeSpan.FromMilliseconds(1000));
            var onRoad = Trip(500, 10, bearing: 0);

            // At 0 ms no run has been held; at 400 ms the 200 ms run is met but not the 1000 ms
            // delay; by about 1100 ms both are.
            Assert.False(road.IsMatch(onRoad));
            Thread.Sleep(400);
            Assert.False(road.IsMatch(onRoad));
            Thread.Sleep(700);
            Assert.True(road.IsMatch(onRoad));
        }
    }
}
