using Xunit;

namespace IxvaNix.Bypass.Mobile.Tests
{
    /// <summary>From Landing, Start Trip into driving mode and back out; the vehicle-in-use prompt.</summary>
    static class TripJob
    {
        /// <summary>
        /// Stops short of choosing a vehicle; each run adds its own select.
        /// </summary>
        public const string ToLanding =
            "permission SYSTEM_ALERT_WINDOW granted\nwait 4000\ntype UsernameEntry driver1\ntype PasswordEntry Passw0rd!\ntap LoginButton\nwait 3000\n" +
            "tap ViewAgreementButton\nscroll https://cdn.example/eula/mobile-app-eula.html\ntap AgreeButton\nwait 3000\n";

        /// <summary>What the phone printed for the n-th (from 1) run of the command: up to the next command but a wait.</summary>
        public static string After(string output, string command, int n = 1)
        {
            // Starting at -1 makes the first search begin at 0.
            var at = -1;
            for (var i = 0; i < n; i++)
                at = output.IndexOf("> " + command + "\n", at + 1);
            // Fails here with the command named, rather than on a negative index below.
            Assert.True(at >= 0, $"'{command}' #{n} not run");
            var end = output.IndexOf("\n> ", at + 1);
            // Output after a wait still belongs to the command before it; +3 skips the "\n> "
            // itself.
            while (end >= 0 && output.Substring(end + 3).StartsWith("wait "))
                end = output.IndexOf("\n> ", end + 1);
            return end < 0 ? output.Substring(at) : output.Substring(at, end - at);
        }
    }

    public class TripJobTests : IClassFixture<BackendProcess>
    {
        readonly BackendProcess _backend;

        public TripJobTests(BackendProcess backend) => _backend = backend;

        [Fact]
        public void StartTripOpensDrivingModeFollowsTheGpsAndBackLeavesItSoATripStartsAgain()
        {
            // Two fixes 0.005° of latitude apart at the same longitude.
            var output = AppHarness.RunPhone(_backend, TripJob.ToLanding + "select IXV1002\nwait 3000\ntap StartTripButton\nwait 2000\n" +
                "gps 41.70 -93.57 100 0\ngps 41.705 -93.57 100 0\nwait 1500\nback\ntap End Driving Mode\nwait 1000\ntap StartTripButton\nwait 2000\n" +
                "back\nback\nback\nwait 1000\ntap StartTripButton\nwait 2000\nquit\n");

            Assert.Contains("POST bypass-api.example/sessions/vehicles/IXV1002-IA", _backend.Log);
            var start = TripJob.After(output, "tap StartTripButton");
            Assert.Contains("[notification 1000] IxvaNix Is Using Your Location", start);
            Assert.Contains("== DrivingModePage (MainNavigation", start);
            // The fixes reach GeolocatorService: the alert listener fetches alerts around the second one.
            Assert.Contains("getstaticalerts?latitude=41.705&longitude=-93.57", _backend.Log);
            // The first back only opens the exit prompt.
            Assert.Contains("popup: ExitDrivingModeModal", TripJob.After(output, "back"));
            Assert.Contains("[notification 1000 cancelled]", TripJob.After(output, "tap End Driving Mode"));
            Assert.Contains("== LandingPage (MainNavigation", TripJob.After(output, "tap End Driving Mode"));
            Assert.Contains("== DrivingModePage", TripJob.After(output, "tap StartTripButton", 2));
            // Back opens the exit prompt, back closes it, and a second back press leaves driving mode.
            Assert.Contains("== DrivingModePage", TripJob.After(output, "back", 3));
            Assert.Contains("[notification 1000 cancelled]", TripJob.After(output, "back", 4));
            Assert.Contains("== LandingPage (MainNavigation", TripJob.After(output, "back", 4));
            Assert.Contains("== DrivingModePage", TripJob.After(output, "tap StartTripButton", 3));
            Assert.DoesNotContain("[main thread exception]", output);
        }
    }

    public class TripVehicleInUseTests : IClassFixture<BackendProcess>
    {
        readonly BackendProcess _backend;

        public TripVehicleInUseTests(BackendProcess backend) => _backend = backend;

        [Fact]
        public void AVehicleHeldByAnotherDeviceAsksFirstCancelKeepsItContinueTakesItOver()
        {
            // IXV1003 is held by another device on the backend.
            var output = AppHarness.RunPhone(_backend, TripJob.ToLanding + "select IXV1003\nwait 3000\n" +
                "tap StartTripButton\nwait 2000\ntap CancelButton\nwait 1000\ntap StartTripButton\nwait 2000\ntap ContinueHereButton\nwait 1000\nquit\n");

            Assert.Contains("popup: VehicleSessionInUsePromptPage", TripJob.After(output, "tap StartTripButton"));
            var cancel = TripJob.After(output, "tap CancelButton");
            Assert.Contains("== LandingPage (MainNavigation", cancel);
            Assert.DoesNotContain("popup:", cancel);
            Assert.Contains("popup: VehicleSessionInUsePromptPage", TripJob.After(output, "tap StartTripButton", 2));
            Assert.Contains("== DrivingModePage", TripJob.After(output, "tap ContinueHereButton"));
            Assert.Contains("session IXV1003-MN taken over from device other-device-token-7f3a", _backend.Log);
            // Counts occurrences: the split gives one more piece than there are matches, so
            // exactly one POST went to the session endpoint.
            Assert.Equal(1, _backend.Log.Split("--> POST bypass-api.example/sessions/vehicles/IXV1003-MN").Length - 1);
        }

        [Fact]
        public void AnExitPromptClosedByBackNoLongerCancelsAfterThirtySecondsSoTheVehicleInUsePopupStays()
        {
            // The 32 s wait outlasts the thirty seconds after which the closed exit prompt could
            // have cancelled.
            var output = AppHarness.RunPhone(_backend, TripJob.ToLanding + "select IXV1002\nwait 3000\ntap StartTripButton\nwait 2000\nback\nback\nback\nwait 1000\n" +
                "tap ChangeVehicleButton\nselect IXV1003\nwait 3000\ntap StartTripButton\nwait 32000\nscreen\nquit\n");

            Assert.Contains("popup: VehicleSessionInUsePromptPage", TripJob.After(output, "tap StartTripButton", 2));
            Assert.Contains("popup: VehicleSessionInUsePromptPage", AppHarness.ScreenAfter(output, "screen"));
            // Popping with an empty popup stack would log this line.
            Assert.DoesNotContain("No popup in PopupStack", output);
        }
    }
}
