using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace IxvaNix.Bypass.Mobile.Tests
{
    /// <summary>
    /// In driving mode, northbound on I-35 past a seed site: the weigh-station screen with the backend's decision
    /// and its notification, the events posted, and back to driving mode after the site exit.
    /// </summary>
    static class WeighStationJob
    {
        /// <summary>Signs in, starts a trip with the vehicle and drives north through the site whose ramp is at the latitude:
        /// site fence entry 2.5 km before the ramp, then WIM, ICN, compliance, and the dynamic exit (into its inner circle,
        /// inside the outer one, out of it).</summary>
        public static string Drive(string vehicle, double ramp, string afterStart = "") =>
            TripJob.ToLanding + $"select {vehicle}\nwait 3000\ntap StartTripButton\nwait 2000\n{afterStart}" +
            Points(ramp, (-0.040, 1000), (-0.025, 3000), (-0.015, 1500), (-0.008, 2000), (-0.002, 1000),
                         (0.0095, 1000), (0.0105, 1000), (0.013, 2000)) +
            "screen\nback\ntap End Driving Mode\nwait 1000\ntap Last Decision\nwait 1500\nquit\n";

        static string Points(double ramp, params (double Offset, int Wait)[] points) =>
            string.Concat(points.Select(p => FormattableString.Invariant($"gps {ramp + p.Offset:0.0000} -93.57 100 0\nwait {p.Wait}\n")));

        /// <summary>The weigh-station screen of the site with a tenth-of-a-mile distance and the decision's texts.</summary>
        public static Regex Screen(string site, string decision) =>
            new Regex($@"label\[SiteName\]: {site}\nlabel\[MilesRemaining\]: \d+(\.\d)?\n{decision}");
    }

    public class WeighStationPullInTests : IClassFixture<BackendProcess>
    {
        readonly BackendProcess _backend;

        public WeighStationPullInTests(BackendProcess backend) => _backend = backend;

        [Fact]
        public void APullInDecisionReachesTheWeighStationScreenAndTheNotification()
        {
            var output = AppHarness.RunPhone(_backend, WeighStationJob.Drive("IXV1002", 41.84));

            Assert.Contains("GET sites-api.example/tables/SiteSync", _backend.Log);
            Assert.Matches(WeighStationJob.Screen("I-35 NB Ankeny", @"label\[DecisionDescriptionText\]: APPROACHING\n"), output);
            // The site entry is posted with the time from the NTP stand-in (none without an answer from it).
            Assert.Matches(@"POST events-api.example/events/geolocation \[bearer\] body: \{""EventType"":0,.*""NtpTimestamp"":\{""CurrentDeviceTime""", _backend.Log);
            Assert.Contains("GET events-api.example/decisions/101/3AKJHHDR2NSNB5678", _backend.Log);
            Assert.Matches(WeighStationJob.Screen("I-35 NB Ankeny", @"label\[DecisionDescriptionText\]: PULL IN\nlabel\[DecisionInstruction\]: ENTER WEIGH STATION"), output);
            Assert.Contains("PULL IN TO STATION: Please pull into the weigh station.", output);
            Assert.DoesNotMatch(@"label\[MilesRemaining\]: \d+\.\d\d", output);
            Assert.DoesNotContain("[main thread exception]", output);
        }
    }

    public class WeighStationBypassTests : IClassFixture<BackendProcess>
    {
        readonly BackendProcess _backend;

        public WeighStationBypassTests(BackendProcess backend) => _backend = backend;

        [Fact]
        public void ABypassDecisionIsShownPostedAfterTheExitAndKeptAsTheLastDecision()
        {
            var output = AppHarness.RunPhone(_backend, WeighStationJob.Drive("IXV1001", 41.84));

            Assert.Matches(WeighStationJob.Screen("I-35 NB Ankeny", @"label\[DecisionDescriptionText\]: BYPASS\nlabel\[DecisionInstruction\]: OK TO KEEP DRIVING"), output);
            Assert.Contains("BYPASS WEIGH STATION: You are free to bypass the weigh station.", output);
            // The transaction after the exit: every stage, and the decision shown at the ICN for this vehicle and site.
            var bypass = Regex.Match(_backend.Log, @"POST events-api.example/events/bypass \[bearer\] body: (.*)").Groups[1].Value;
            foreach (var stage in new[] { "Advance", "Wim", "Icn", "Compliance", "SiteExit" })
                Assert.Matches($@"""{stage}Geolocation"":\{{""EventType"":\d", bypass);
            Assert.Matches(@"""InCabNotification"":\{""DisplayedDecision"":0,[^}]*""SiteId"":101,""LicensePlateNumber"":""IXV1001"",""LicensePlateState"":""IA"",""Vin"":""1XKYD49X5LJ401234""", bypass);
            Assert.Contains("== DrivingModePage", TripJob.After(output, "screen"));
            var last = TripJob.After(output, "tap Last Decision");
            Assert.Contains("label[LastDecisionSiteName]: I-35 NB Ankeny", last);
            Assert.Contains("label[LastDecisionDescription]: BYPASS", last);
            Assert.Contains("label[LastDecisionInstruction]: OK TO KEEP DRIVING", last);
        }
    }

    public class WeighStationNoDecisionTests : IClassFixture<BackendProcess>
    {
        readonly BackendProcess _backend;

        public WeighStationNoDecisionTests(BackendProcess backend) => _backend = backend;

        [Fact]
        public void WithNoDecisionYetThePollKeepsWaitingAndTheIcnFallbackIsKeptAsTheLastDecision()
        {
            // IXV1003 has no decision at Huxley (an RFID site; the vehicle is mobile-only): polls get 404 until the ICN.
            var output = AppHarness.RunPhone(_backend, WeighStationJob.Drive("IXV1003", 41.90, "tap ContinueHereButton\nwait 2000\n"));

            Assert.True(Regex.Matches(_backend.Log, @"<-- 404 GET events-api.example/decisions/102/1FUJGLDR9MLMA9012").Count >= 3);
            Assert.Matches(WeighStationJob.Screen("I-35 NB Huxley", @"label\[DecisionDescriptionText\]: APPROACHING\n"), output);
            Assert.Matches(WeighStationJob.Screen("I-35 NB Huxley", @"label\[DecisionDescriptionText\]: FOLLOW\nlabel\[DecisionReason\]: NO DECISION\nlabel\[DecisionInstruction\]: STATION ROAD SIGNS"), output);
            Assert.Contains("FOLLOW ROAD SIGNS: Bypass decision was follow road signs.", output);
            Assert.Contains("== DrivingModePage", TripJob.After(output, "screen"));
            // The poll answered after the ICN leaves the ICN's fallback as it was.
            var last = TripJob.After(output, "tap Last Decision");
            Assert.Contains("label[LastDecisionSiteName]: I-35 NB Huxley", last);
            Assert.Contains("label[LastDecisionReason]: NO DECISION", last);
            Assert.DoesNotContain("[main thread exception]", output);
        }
    }
}
