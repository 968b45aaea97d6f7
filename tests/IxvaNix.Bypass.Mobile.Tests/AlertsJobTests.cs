using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Implementation.Services;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Models;
using Xunit;

namespace IxvaNix.Bypass.Mobile.Tests
{
    /// <summary>Road alerts in driving mode, and the Alert settings page.</summary>
    public class AlertsJobTests : IClassFixture<BackendProcess>
    {
        /// <summary>
        /// The waits give the vehicle selection and the trip start time to finish before the next
        /// command runs, so GPS points arrive only once driving mode is up.
        /// </summary>
        const string ToDrivingMode = "select IXV1002\nwait 3000\ntap StartTripButton\nwait 2000\n";

        // Southbound through A-202 (direction-less work zone, 400 m around 41.815) from 41.96, so it lies
        // beyond the first 15 km fetch and is fetched only when the trip has gone 14 km further.
        const string SouthThroughTheWorkZone =
            "gps 41.960 -93.57 100 180\ngps 41.955 -93.57 100 180\ngps 41.920 -93.57 100 180\ngps 41.885 -93.57 100 180\n" +
            "gps 41.850 -93.57 100 180\ngps 41.826 -93.57 100 180\nwait 1500\ngps 41.822 -93.57 100 180\nwait 1000\n" +
            "gps 41.818 -93.57 100 180\nwait 1500\ngps 41.815 -93.57 100 180\nwait 1000\ngps 41.810 -93.57 100 180\nwait 1500\n";

        readonly BackendProcess _backend;

        public AlertsJobTests(BackendProcess backend) => _backend = backend;

        /// <summary>The shipped seed with account 5001's work zones and congestion left to the user, and
        /// driver2 and IXV1003 on account 5002, whose admin turns work zones off.</summary>
        static BackendProcess BackendWithUserAndAdminSettings()
        {
            // Each Replace needs the shipped seed's exact text. If the text is absent, nothing
            // changes and nothing fails here. The third one puts account 5002's admin settings
            // first in the AlertSettings array.
            var seed = File.ReadAllText(AppHarness.SeedPath)
                .Replace("\"WorkZone\": \"Enabled\"", "\"WorkZone\": \"UserPreferenceDefaultEnabled\"")
                .Replace("\"Congestion\": \"Enabled\"", "\"Congestion\": \"UserPreferenceDefaultEnabled\"")
                .Replace("\"AlertSettings\": [", "\"AlertSettings\": [ { \"AccountNumber\": 5002, \"FeatureStatus\": \"Enabled\", " +
                         "\"AlertPushNotificationStatus\": true, \"Settings\": { \"WorkZone\": \"Disabled\", \"Congestion\": \"Enabled\" } },");
            // Moves each owner to account 5002 by changing the first "AccountNumber": 5001 after
            // the owner's entry. If the owner text is missing, IndexOf gets -1 as its start and
            // throws.
            foreach (var owner in new[] { "\"Username\": \"driver2\"", "\"LicensePlate\": \"IXV1003\"" })
            {
                var at = seed.IndexOf("\"AccountNumber\": 5001", seed.IndexOf(owner));
                // Splices out only that one occurrence, where Replace would move every 5001
                // record.
                seed = seed.Substring(0, at) + "\"AccountNumber\": 5002" + seed.Substring(at + "\"AccountNumber\": 5001".Length);
            }
            var path = Path.Combine(AppHarness.NewDataFolder(), "seed.json");
            File.WriteAllText(path, seed);
            return BackendProcess.WithSeed(path);
        }

        [Fact]
        public void AnAlertAheadIsFetchedEnteringItShowsItsScreenAndNotificationLeavingItPostsTheEventAndGoesBack()
        {
            var output = AppHarness.RunPhone(_backend, TripJob.ToLanding + ToDrivingMode + SouthThroughTheWorkZone + "quit\n");

            Assert.Contains("GET alerts-api.example/tables/AlertTypeSync", _backend.Log);
            Assert.Contains("getalertimages?lastUpdatedDateTime=", _backend.Log);
            // The first fetches come from 41.955. The refetch below at 41.826 is 0.129° further
            // south, which is about 14.3 km at roughly 111 km a degree.
            Assert.Contains("getdynamicalerts?latitude=41.955&longitude=-93.57", _backend.Log);
            Assert.Contains("getoffstreetparking?latitude=41.955&longitude=-93.57&radius=15000", _backend.Log);
            // 14 km on, near the edge of the first fetch, the alerts are fetched again.
            Assert.Contains("getstaticalerts?latitude=41.826&longitude=-93.57&radius=15000", _backend.Log);
            // 41.818 is 0.003° (about 333 m) from the zone's centre at 41.815, so it lies inside
            // the 400 m zone.
            var enter = TripJob.After(output, "gps 41.818 -93.57 100 180");
            Assert.Contains("[notification 7] Approaching DirectionLessWorkZone", enter);
            Assert.Contains("== AlertPage (AlertNavigation", enter);
            Assert.Contains("label[AlertCategory]: DirectionLessWorkZone", enter);
            Assert.Contains("label[AlertDescription]: ROAD", enter);
            Assert.Contains("image[AlertImage]: stream", enter);
            // 41.810 is 0.005° (about 555 m) from the centre, outside the zone, so the alert
            // screen gives way to driving mode.
            Assert.Contains("== DrivingModePage (MainNavigation", TripJob.After(output, "gps 41.810 -93.57 100 180"));
            // Single: leaving the zone must post exactly one alert event.
            var alertEvent = _backend.Log.Split('\n').Single(l => l.Contains("--> POST alerts-service.example/events/alert"));
            Assert.Contains("\"AlertId\":\"A-202\"", alertEvent);
            Assert.Contains("\"Vin\":\"3AKJHHDR2NSNB5678\"", alertEvent);
            // The exit point is the 41.810 fix, serialized without its trailing zero.
            Assert.Contains("\"ExitLocation\":{\"Longitude\":-93.57,\"Latitude\":41.81}", alertEvent);
        }

        [Fact]
        public void LiveAlertsAreAskedForTheHeadingDrivenWhenTheBearingsStraddleNorth()
        {
            // A backend of its own, as a drive keeps driver1 and its vehicle held.
            using var backend = new BackendProcess();
            // Bearings 2 and 358 have an arithmetic mean of 180. The heading asked for must be
            // 359, the mean taken across north.
            AppHarness.RunPhone(backend, TripJob.ToLanding + ToDrivingMode + "gps 41.800 -93.57 100 2\ngps 41.804 -93.57 100 358\nwait 2000\nquit\n");

            Assert.Contains("getdynamicalerts?latitude=41.804&longitude=-93.57&heading=359&", backend.Log);
        }

        [Fact]
        public void AWorkZoneSwitchTurnedOffShowsNoWorkZoneAlertNorItsNotification()
        {
            using var backend = BackendWithUserAndAdminSettings();

            // The switch is turned off before the trip starts. The drive starts at 41.824, 0.009°
            // (about 1 km) north of the zone.
            var output = AppHarness.RunPhone(backend, TripJob.ToLanding + "select IXV1002\nwait 3000\n" +
                "tap Alert Settings\nwait 1500\ntoggle WorkZoneSwitch off\nback\ntap StartTripButton\nwait 2000\n" +
                "gps 41.824 -93.57 100 180\ngps 41.822 -93.57 100 180\nwait 1500\ngps 41.818 -93.57 100 180\nwait 1500\n" +
                "gps 41.810 -93.57 100 180\nwait 1500\nquit\n");

            Assert.Contains("switch[WorkZoneSwitch]: off", TripJob.After(output, "toggle WorkZoneSwitch off"));
            // A-202 is entered (and left), but neither its screen nor its notification shows.
            Assert.Contains("\"AlertId\":\"A-202\"", backend.Log);
            // Only the output from the first drive point on is checked, so the settings page
            // visited earlier cannot match. If that point is missing, IndexOf gives -1 and
            // Substring throws.
            var drive = output.Substring(output.IndexOf("> gps 41.824"));
            Assert.DoesNotContain("AlertPage", drive);
            Assert.DoesNotContain("Approaching", drive);
        }

        [Fact]
        public void AdminSettingsLockTheirSwitchesAndAVehicleOfAnotherAccountBringsItsAdminSettings()
        {
            using var backend = BackendWithUserAndAdminSettings();

            var output = AppHarness.RunPhone(backend, TripJob.ToLanding + "select IXV1002\nwait 3000\ntap Alert Settings\nwait 1500\nback\n" +
                "tap Log Out\nwait 2000\ntype UsernameEntry driver2\ntype PasswordEntry Highway#42\ntap LoginButton\nwait 3000\n" +
                "tap ViewAgreementButton\nscroll https://cdn.example/eula/mobile-app-eula.html\ntap AgreeButton\nwait 3000\n" +
                "select IXV1003\nwait 3000\ntap Alert Settings\nwait 1500\ntoggle WorkZoneSwitch on\nquit\n");

            // The first visit shows account 5001's settings. Work zones there are left to the user
            // and default to on, so the switch is on and can be changed.
            var user = TripJob.After(output, "tap Alert Settings");
            Assert.Contains("switch[EnableAllAlertsSwitch]: on\n", user);
            Assert.Contains("switch[WorkZoneSwitch]: on\n", user);
            // Selecting a vehicle of account 5002 refreshes the admin settings the page shows.
            var admin = TripJob.After(output, "tap Alert Settings", 2);
            Assert.Contains("switch[EnableAllAlertsSwitch]: on (disabled)", admin);
            // The admin's Disabled shows as off and locked.
            Assert.Contains("switch[WorkZoneSwitch]: off (disabled)", admin);
            Assert.Contains("Set by your administrator", admin);
            var toggle = TripJob.After(output, "toggle WorkZoneSwitch on");
            // Toggling a locked switch is refused, and the switch stays off.
            Assert.Contains("disabled: WorkZoneSwitch", toggle);
            Assert.Contains("switch[WorkZoneSwitch]: off (disabled)", toggle);
        }

        /// <summary>Records the lookups; each answers one alert of its kind.</summary>
        sealed class AlertLookups : IAlertRepository
        {
            public readonly List<string> Calls = new List<string>();

            Task<Alert[]> Answer(string call, string id, AlertClassification classification)
            {
                Calls.Add(call);
                // Name repeats the id, so each answer can be told apart by its id alone.
                return Task.FromResult(new[] { new Alert { Id = id, Name = id, AlertTypeCategory = "WorkZone", Classification = classification } });
            }

            public Task<Alert[]> Get(Geolocation geolocation, int radius) => Answer($"static {radius}", "S", AlertClassification.Motion);
            public Task<Alert[]> GetInrixAlerts(Geolocation geolocation, double heading, int radius) => Answer($"dynamic {heading} {radius}", "D", AlertClassification.RealTimeIncident);
            public Task<Alert[]> GetInrixParkingAlerts(Geolocation geolocation, int radius) => Answer($"parking {radius}", "P", AlertClassification.RealTimeIncident);
            public Task SyncDynamicImages(bool forceUpdate = false) => Task.CompletedTask;
            public Task<System.DateTime> GetLastUpdatedAlertImageTime() => Task.FromResult(System.DateTime.MinValue);
            public Task<AlertImage> GetAlertImageById(string id) => Task.FromResult<AlertImage>(null);
            public Task<AlertImage[]> GetDynamicImages() => Task.FromResult(new AlertImage[0]);
        }

        [Fact]
        public async Task AMotionFetchAsksForStaticAlertsARealtimeFetchForLiveAndParkingAlertsAndBothAreKept()
        {
            var lookups = new AlertLookups();
            // The two other dependencies are null, so these fetches must reach only the
            // repository.
            var alerts = new AlertService(lookups, null, null);
            var trip = new CurrentTrip { SignificantCurrentPoint = new TripPoint { Latitude = 41.9, Longitude = -93.57 }, AverageBearing = 180 };

            await alerts.FetchProximityAlerts(15, trip, (int)AlertFilterClassification.Motion);
            // A Motion fetch asks the static lookup only.
            Assert.Equal(new[] { "static 15000" }, lookups.Calls);

            await alerts.FetchProximityAlerts(15, trip, (int)AlertFilterClassification.Realtime);
            // The live lookup gets the trip's AverageBearing (180) and the radius as passed (15).
            // The static and parking lookups get it as 15000.
            Assert.Equal(new[] { "static 15000", "dynamic 180 15", "parking 15000" }, lookups.Calls);
            // The realtime fetch keeps the static alert from the earlier fetch. The ids are sorted
            // because their order is not asserted.
            Assert.Equal(new[] { "D", "P", "S" }, alerts.Get().Select(a => a.Id).OrderBy(id => id));
            // An alert is found by its geofence (lookup) id as well as by its id.
            var live = alerts.Get("D");
            // Same: both lookups must return the one instance, not a copy.
            Assert.Same(live, alerts.Get(live.LookupId));
        }
    }
}
