using System;
using System.Collections.Generic;
using IxvaNix.Common.Geofencing;
using IxvaNix.Common.Geofencing.Geofences;
using IxvaNix.Common.Geofencing.Guards;
using Xunit;
using static IxvaNix.Bypass.Mobile.Tests.Geo;

namespace IxvaNix.Bypass.Mobile.Tests
{
    /// <summary>
    /// The manager is a process-wide singleton with a static trip history, so every test that
    /// feeds it belongs to this one collection and starts from an empty registration set.
    /// </summary>
    [CollectionDefinition("GeofenceManager", DisableParallelization = true)]
    public class GeofenceManagerCollection { }

    [Collection("GeofenceManager")]
    public class GeofenceManagerTests : IDisposable
    {
        /// <summary>
        /// The same process-wide instance for every test. Only the clearing below keeps the tests
        /// independent.
        /// </summary>
        readonly IGeofenceManager _manager = GeofenceManager.Current;
        readonly List<string> _events = new List<string>();

        public GeofenceManagerTests()
        {
            // xUnit builds a new class instance per test, so each test starts with no fences.
            // Dispose clears again after it.
            _manager.UnregisterAllGeofences();
        }

        public void Dispose()
        {
            _manager.UnregisterAllGeofences();
        }

        void Register(string id, bool isOneTime, double north = 0)
        {
            // Every fence has radius 100 and a SpeedGuard(5), so entering needs speed as well as
            // position.
            _manager.RegisterGeofence(id, new Circle(100, At(north, 0).Latitude, Lon0, new SpeedGuard(5)), isOneTime,
                (s, e) => _events.Add("enter " + e.Id), (s, e) => _events.Add("exit " + e.Id));
        }

        [Fact]
        public void CircleEntersAtSpeedExitsOnLeavingAndCanBeEnteredAgain()
        {
            Register("alert", false);

            // At 3 km/h, under the guard's 5, this point raises no enter.
            _manager.ProcessGeofences(Trip(0, 0, kmh: 3));
            _manager.ProcessGeofences(Trip(0, 0));
            // Still inside the fence: no second enter.
            _manager.ProcessGeofences(Trip(50, 0));
            _manager.ProcessGeofences(Trip(300, 0));
            _manager.ProcessGeofences(Trip(0, 0));

            Assert.Equal(new[] { "enter alert", "exit alert", "enter alert" }, _events);
        }

        [Fact]
        public void OneTimeFenceIsRemovedOnExitNotOnEnter()
        {
            Register("wim", true);

            _manager.ProcessGeofences(Trip(0, 0));
            // A one-time fence stays registered after it is entered.
            Assert.Single(_manager.GetRegisteredGeofences());
            _manager.ProcessGeofences(Trip(300, 0));
            _manager.ProcessGeofences(Trip(0, 0));

            Assert.Empty(_manager.GetRegisteredGeofences());
            Assert.Equal(new[] { "enter wim", "exit wim" }, _events);
        }

        [Fact]
        public void UnregisteredFenceRaisesNoMoreCallbacks()
        {
            Register("site", false);

            _manager.ProcessGeofences(Trip(0, 0));
            _manager.UnregisterGeofence("site");
            _manager.ProcessGeofences(Trip(300, 0));
            _manager.ProcessGeofences(Trip(0, 0));

            Assert.Equal(new[] { "enter site" }, _events);
        }

        [Fact]
        public void FenceBeyond65KmIsEnteredOnceTheVehicleHasDrivenNear()
        {
            Register("far", false, north: 100000);

            _manager.ProcessGeofences(Trip(0, 0));
            // The far fence was registered before the vehicle came near it, yet it must still be
            // entered.
            _manager.ProcessGeofences(Trip(100000, 0));

            Assert.Equal(new[] { "enter far" }, _events);
        }

        [Fact]
        public void RunOneTimeCheckTellsWhetherThePointMatchesNow()
        {
            // This circle is never registered, so the check needs no registration.
            var icn = new Circle(100, Lat0, Lon0, new SpeedGuard(5));

            Assert.True(_manager.RunOneTimeCheck(Trip(0, 0), icn));
            Assert.False(_manager.RunOneTimeCheck(Trip(300, 0), icn));
        }
    }
}
