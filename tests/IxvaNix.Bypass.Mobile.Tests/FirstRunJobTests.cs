using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace IxvaNix.Bypass.Mobile.Tests
{
    /// <summary>The first run - loading, the version check, permissions, the sign-in screen, sleep and resume.</summary>
    public class FirstRunJobTests : IClassFixture<BackendProcess>
    {
        readonly BackendProcess _backend;

        public FirstRunJobTests(BackendProcess backend) => _backend = backend;

        static BackendProcess BackendWithVersions(string from, string to)
        {
            // Replace does not check that the old text exists. A changed seed leaves the versions
            // as shipped.
            var seed = Path.Combine(AppHarness.NewDataFolder(), "seed.json");
            File.WriteAllText(seed, File.ReadAllText(AppHarness.SeedPath).Replace(from, to));
            return BackendProcess.WithSeed(seed);
        }

        [Fact]
        public void AFreshPhoneAsksForPermissionsReachesLoginAndSleepAndResumeReachTheBackgroundServices()
        {
            // Background location is denied and the overlay permission granted, then the app
            // sleeps and resumes on the sign-in screen.
            var output = AppHarness.RunPhone(_backend,
                "permission ACCESS_BACKGROUND_LOCATION denied\npermission SYSTEM_ALERT_WINDOW granted\ntap CancelButton\nwait 1500\nsleep\nresume\nwait 3000\nquit\n");

            Assert.Contains("LocationPermissionPage", output);
            Assert.DoesNotContain("not found: ", output);
            Assert.Contains("== LoginPage (LoginNavigation", output);
            // The network-time service syncs after start and again after resume.
            Assert.True(Regex.Matches(_backend.Log, "NTP query").Count >= 2, _backend.Log);
            Assert.DoesNotContain("[main thread exception]", output);
        }

        [Fact]
        public void BelowTheRequiredVersionTheUpdatePopupStopsTheLoading()
        {
            using var backend = BackendWithVersions("\"MinimumRequired\": \"0.9.0\"", "\"MinimumRequired\": \"2.0.0\"");

            var output = AppHarness.RunPhone(backend, "permission SYSTEM_ALERT_WINDOW granted\ntap UpdateButton\nback\nwait 1000\nquit\n");

            Assert.Contains("popup: MinimumRequiredVersionPromptPage", output);
            Assert.Contains("[launcher] open", output);
            Assert.Contains("label[LoadingProgressMessage]: Confirming app version...", output);
            Assert.DoesNotContain("LoginPage", output);
        }

        [Fact]
        public void BelowTheRecommendedVersionThePopupShowsOnceADayAndLoadingContinuesAfterIt()
        {
            using var backend = BackendWithVersions("\"MinimumRecommended\": \"1.0.0\"", "\"MinimumRecommended\": \"2.0.0\"");
            // Both runs share one data folder, so the first run's record of showing the popup
            // holds for the second run on the same day.
            var data = AppHarness.NewDataFolder();

            var first = AppHarness.RunPhone(backend, "permission SYSTEM_ALERT_WINDOW granted\ntap NotNowButton\nwait 1000\nquit\n", data);
            var again = AppHarness.RunPhone(backend, "permission SYSTEM_ALERT_WINDOW granted\nwait 3000\nquit\n", data);

            Assert.Contains("MinimumRecommendedVersionPromptPage", first);
            Assert.DoesNotContain("not found: ", first);
            Assert.Contains("== LoginPage (LoginNavigation", first);
            Assert.DoesNotContain("MinimumRecommendedVersionPromptPage", again);
            Assert.Contains("== LoginPage (LoginNavigation", again);
        }
    }
}
