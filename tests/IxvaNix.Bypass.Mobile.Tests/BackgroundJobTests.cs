using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace IxvaNix.Bypass.Mobile.Tests
{
    /// <summary>
    /// Background work, each through the services the app registers and starts. A
    /// timer's callback is run with the phone's "timer" command instead of waiting its period.
    /// </summary>
    public static class Background
    {
        public const string SignedIn =
            "permission android.permission.SYSTEM_ALERT_WINDOW granted\n" +
            "wait 2000\n" +
            "type UsernameEntry driver1\n" +
            "type PasswordEntry Passw0rd!\n" +
            "tap LoginButton\n" +
            "wait 3000\n" +
            "tap ViewAgreementButton\n" +
            "scroll https://cdn.example/eula/mobile-app-eula.html\n" +
            "tap AgreeButton\n" +
            "wait 1000\n";

        public const string OnLanding = SignedIn + "select IXV1002 | IA\nwait 2000\n";

        public const string Driving = OnLanding + "tap StartTripButton\nwait 2000\n";

        /// <summary>A backend whose seed is the shipped one with the given text replaced.</summary>
        public static BackendProcess BackendWith(string oldText, string newText)
        {
            var seed = File.ReadAllText(AppHarness.SeedPath);
            // Fails here if the seed no longer holds the text, instead of running silently against
            // an unchanged seed.
            Assert.Contains(oldText, seed);
            var path = Path.Combine(AppHarness.NewDataFolder(), "seed.json");
            File.WriteAllText(path, seed.Replace(oldText, newText));
            return BackendProcess.WithSeed(path);
        }

        /// <summary>Runs the script and returns what the phone printed and the backend logged meanwhile.</summary>
        public static (string Phone, string Backend) Run(BackendProcess backend, string script)
        {
            // The class's backend is shared, so only what is logged after this offset belongs to
            // this run.
            var start = backend.Log.Length;
            var phone = AppHarness.RunPhone(backend, script);
            return (phone, backend.Log.Substring(start));
        }

        /// <summary>The part of the phone's output from the given command on.</summary>
        public static string After(string output, string command) => output.Substring(output.IndexOf("> " + command, StringComparison.Ordinal));
    }

    public class BackgroundJobTests : IClassFixture<BackendProcess>
    {
        readonly BackendProcess _backend;

        public BackgroundJobTests(BackendProcess backend) => _backend = backend;

        [Fact]
        public void TelemetryStoresAtMostOnePointAMinuteInDrivingModeAndUploadsThemWithTheDeviceId()
        {
            // Omnitracs' sample callback integrates the vehicle named INT-TEST: its device id comes
            // from the device-type lookup (TelematicsIntegrationManager).
            using var backend = Background.BackendWith("\"OmniName\": \"TRK-102\"", "\"OmniName\": \"INT-TEST\"");
            // Four fixes 0.004° (about 445 m) apart, 700 ms between them, all fall within one
            // minute. Exactly one point must be stored.
            var (phone, log) = Background.Run(backend, Background.SignedIn + "remoteconfig MaxTollsFeature true\n" +
                "broadcast com.omnitracs.mobile.sample.receiver.XrsCallbackReceived\nwait 3000\n" +
                "gps 41.7800 -93.5700 100 0\nwait 700\ngps 41.7840 -93.5700 100 0\nwait 700\ngps 41.7880 -93.5700 100 0\nwait 700\n" +
                "gps 41.7920 -93.5700 100 0\nwait 700\ntimer ITelemetryService\nquit\n");

            Assert.Contains("== DrivingModePage", phone);
            Assert.Contains("--> POST telemetry-api.example/api/v1/location/gpslocations", log);
            Assert.Contains("gps trace gpsTraceEvent.json.gz: device 880002", log);
            Assert.Single(Regex.Matches(log, @"\n\[backend\]\s+lat 41\.\d+ lon -93\.57 "));
        }

        [Fact]
        public void ARefreshTokenGrantRenewsTheExpiringTokenAndFailingOfflineKeepsTheUserSignedIn()
        {
            // 65 s tokens need a refresh 5 s after they are issued.
            using var backend = Background.BackendWith("\"TokenLifetimeSeconds\": 3600,", "\"TokenLifetimeSeconds\": 65,");
            // The 6 s wait passes the refresh point of 5 s. The first timer runs offline and must
            // not sign the user out. The second, online, must renew the token.
            var (phone, log) = Background.Run(backend, Background.OnLanding + "wait 6000\n" +
                "network off\ntimer AuthenticationBackgroundService\nnetwork on\nwait 500\ntimer AuthenticationBackgroundService\nquit\n");

            Assert.Contains("grant_type=refresh_token", log);
            // Every token request reaching the backend got a 200, so the offline attempt never
            // reached it.
            Assert.Equal(Regex.Matches(log, "--> POST identity-api.example/connect/token").Count, Regex.Matches(log, "<-- 200 POST identity-api.example/connect/token").Count);
            Assert.DoesNotContain("== LoginPage", Background.After(phone, "network off"));
            Assert.Contains("== LandingPage", phone.Substring(phone.LastIndexOf("> timer AuthenticationBackgroundService", StringComparison.Ordinal)));
        }

        [Fact]
        public void ARefusedRefreshLeavesDrivingModeAndSignsTheUserOut()
        {
            // A refresh token lifetime of 2 s has run out by the 4 s wait, so the refresh is
            // refused with a 400.
            using var backend = Background.BackendWith("\"TokenLifetimeSeconds\": 3600,", "\"TokenLifetimeSeconds\": 65, \"RefreshTokenLifetimeSeconds\": 2,");
            var (phone, log) = Background.Run(backend, Background.Driving + "wait 4000\ntimer AuthenticationBackgroundService\nquit\n");

            Assert.Contains("grant_type=refresh_token", log);
            Assert.Contains("<-- 400 POST identity-api.example/connect/token", log);
            var after = Background.After(phone, "timer AuthenticationBackgroundService");
            Assert.Contains("[notification 1000 cancelled]", after);
            Assert.Contains("== LoginPage (LoginNavigation", after);
        }

        [Fact]
        public void APushThatAnotherDeviceTookTheVehicleShowsTheSessionRejectedPrompt()
        {
            var (phone, log) = Background.Run(_backend, Background.Driving +
                "push message=\"Session claimed\" motiontag=session:vehicle:IXV1002_IA motionextra=other-device-token\nwait 1000\nquit\n");

            var after = Background.After(phone, "push");
            Assert.Contains("IxvaNix Mobile: Your vehicle is currently in use on another device", after);
            Assert.Contains("== LandingPage", after);
            Assert.DoesNotContain("== DrivingModePage", after);
        }

        [Fact]
        public void TheAlarmHandlerShowsTheNotificationItsIntentCarries()
        {
            // Needs no sign-in: the broadcast alone must raise the notification.
            var (phone, _) = Background.Run(_backend, "permission android.permission.SYSTEM_ALERT_WINDOW granted\nwait 1000\n" +
                "broadcast com.ixvanix.motion/IxvaNix.Bypass.Mobile.Droid.Dependencies.SaturdayMP.XPlugins.Notifications.Droid.NotificationAlarmHandler " +
                "title=\"Trip reminder\" message=\"Start your trip before you drive\"\nquit\n");

            Assert.Contains("[notification 0] Trip reminder: Start your trip before you drive", phone);
        }
    }

    /// <summary>The app at rest on Login: its NTP (45 min) and site data (100 s) timers are run once more.</summary>
    public sealed class BackgroundTimersRun : IDisposable
    {
        /// <summary>
        /// Runs once for the whole class. Both tests read the same phone output and backend log.
        /// </summary>
        public BackgroundTimersRun()
        {
            Backend = new BackendProcess();
            (Phone, Log) = Background.Run(Backend, "permission android.permission.SYSTEM_ALERT_WINDOW granted\nwait 3000\n" +
                "timer NtpTimeSyncBackgroundService\ntimer SiteDataSyncBackgroundService\nquit\n");
        }

        public BackendProcess Backend { get; }
        public string Phone { get; }
        public string Log { get; }

        public void Dispose() => Backend.Dispose();
    }

    public class BackgroundTimerTests : IClassFixture<BackgroundTimersRun>
    {
        readonly BackgroundTimersRun _run;

        public BackgroundTimerTests(BackgroundTimersRun run) => _run = run;

        [Fact]
        public void TheNtpTimerAsksTheNtpStandInAtStartAndOnEachTick()
        {
            Assert.Contains("timer NtpTimeSyncBackgroundService: 1 fired", _run.Phone);
            // Two queries: one at start, one from the timer tick.
            Assert.Equal(2, Regex.Matches(_run.Log, @"NTP query from").Count);
        }

        [Fact]
        public void TheSiteDataTimerSyncsTheSitesTableAgain()
        {
            // After the last NTP query (the NTP timer's, run just before) only the site sync asks.
            var afterNtp = _run.Log.Substring(_run.Log.LastIndexOf("NTP query from", StringComparison.Ordinal));
            Assert.Contains("timer SiteDataSyncBackgroundService: 1 fired", _run.Phone);
            Assert.Single(Regex.Matches(afterNtp, @"--> GET sites-api\.example/tables/SiteSync"));
        }
    }

    /// <summary>
    /// A drive through site 101 (I-35 NB Ankeny) whose site exit is passed with the network off,
    /// then the network comes back. The remote MaxTollsFeature stays at its default (off).
    /// </summary>
    public sealed class OfflineDriveRun : IDisposable
    {
        public OfflineDriveRun()
        {
            Backend = new BackendProcess();
            // 18 fixes from 41.804 to 41.872 (41.804 + 17 × 0.004). The network goes off before
            // the twelfth, at 41.848.
            var drive = string.Concat(Enumerable.Range(0, 18).Select(i =>
                (i == 11 ? "network off\n" : "") + $"gps {41.804 + i * 0.004:0.000} -93.5700 100 0\nwait 600\n"));
            (Phone, Log) = Background.Run(Backend, Background.Driving + drive + "wait 1000\nnetwork on\nwait 2500\nquit\n");
        }

        public BackendProcess Backend { get; }
        public string Phone { get; }
        public string Log { get; }

        public void Dispose() => Backend.Dispose();
    }

    public class OfflineDriveTests : IClassFixture<OfflineDriveRun>
    {
        readonly OfflineDriveRun _run;

        public OfflineDriveTests(OfflineDriveRun run) => _run = run;

        [Fact]
        public void ABypassEventThatFailedOfflineIsQueuedAndSentWhenTheNetworkIsBack()
        {
            Assert.Contains("Error posting bypass event", _run.Phone);
            // Single: the queued event is sent once when the network is back, not once per retry.
            Assert.Single(Regex.Matches(_run.Log, @"--> POST events-api\.example/events/bypass .*""SiteId"":101"));
        }

        [Fact]
        public void EnteringASiteAsksTheNtpStandIn()
        {
            // Starts at the session post for the vehicle, so only what the drive logs is checked.
            var driving = _run.Log.Substring(_run.Log.IndexOf("--> POST bypass-api.example/sessions/vehicles/IXV1002-IA", StringComparison.Ordinal));
            Assert.Contains("\"EventType\":0", driving);
            Assert.Contains("NTP query from", driving);
        }

        [Fact]
        public void WithTheRemoteMaxTollsFeatureOffNoTelemetryIsUploaded()
        {
            Assert.Contains("--> POST events-api.example/events/geolocation", _run.Log);
            // Unlike the telemetry test, which turns MaxTollsFeature on, no location is uploaded
            // here.
            Assert.DoesNotContain("gpslocations", _run.Log);
        }
    }
}
