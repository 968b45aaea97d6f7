using Xunit;

namespace IxvaNix.Bypass.Mobile.Tests
{
    /// <summary>The telematics provider (TSP) job: a deep link, an unknown VIN and Login's "Link to TSP".</summary>
    public class TspJobTests : IClassFixture<BackendProcess>
    {
        const string Setup = "permission android.permission.SYSTEM_ALERT_WINDOW granted\n";

        readonly BackendProcess _backend;

        public TspJobTests(BackendProcess backend) => _backend = backend;

        [Fact]
        public void ADeepLinkSignsTheProviderInAndOpensDrivingModeForItsVehicle()
        {
            // Here the link is passed at launch; the unknown-VIN test sends it while the app is
            // running.
            var output = AppHarness.RunPhone(_backend, Setup + "wait 3000\nquit\n", link: "ixvanixmotion://home/?vin=1XKYD49X5LJ401234&tsp=pedigree");

            Assert.Contains("Page Appearing TSPIntegrationPage", output);
            Assert.Contains("== DrivingModePage (MainNavigation", AppHarness.ScreenAfter(output, "wait 3000"));
            var log = _backend.Log;
            Assert.Contains("POST pkce-api.example/pkce [bearer] body: {\"DeviceId\":", log);
            Assert.Contains("\"TspId\":\"PEDIGREE\",\"Vin\":\"1XKYD49X5LJ401234\"}", log);
            Assert.Contains("<-- 200 POST pkce-api.example/pkce/challenge", log);
            Assert.Contains("grant_type=tsp_hmac&vin=1XKYD49X5LJ401234&tsp_id=PEDIGREE", log);
            Assert.Contains("<-- 200 GET telemetry-api.example/vehicles/1XKYD49X5LJ401234/devicetype", log);
            Assert.Contains("tsp/auth [bearer] body: {\"Vin\":\"1XKYD49X5LJ401234\"", log);
            Assert.Contains("in-motion heartbeat from PEDIGREE/1XKYD49X5LJ401234", log);
            // A provider sign-in never posts the EULA.
            Assert.DoesNotContain("api/v1/eula", log);
        }

        [Fact]
        public void AnUnknownVinLinkedWhileRunningShowsTheVinErrorAndDismissGoesToLogin()
        {
            // A VIN the backend does not know.
            var output = AppHarness.RunPhone(_backend, Setup + "wait 2000\nlink ixvanixmotion://home/?vin=1XKYD49X5LJ409999&tsp=pedigree\nwait 2000\ntap Dismiss\nquit\n");

            var error = AppHarness.ScreenAfter(output, "wait 2000");
            Assert.Contains("== TSPIntegrationPage", error);
            Assert.Contains("VIN not found", error);
            Assert.Contains("We were unable to locate this vehicle identification number. Please try again.", error);
            Assert.Contains("== LoginPage (LoginNavigation", AppHarness.ScreenAfter(output, "tap Dismiss"));
            // The lookup still sends the unknown VIN to the backend.
            Assert.Contains("\"Vin\":\"1XKYD49X5LJ409999\"", _backend.Log);
        }

        [Fact]
        public void LinkToTspListsTheProvidersAndLaunchesTheChosenApp()
        {
            // The provider app is installed before start, and typing Pe filters the list down to
            // it.
            var output = AppHarness.RunPhone(_backend, Setup + "install edu.ndsu.cnse.pedigree.android.eobr Pedigree\nwait 2000\ntap LinkToTspButton\ntap Link\n"
                + "type Application name Pe\nselect Pedigree\ntap Link App\ntap Launch Pedigree\nquit\n");

            Assert.Contains("item: Pedigree", AppHarness.ScreenAfter(output, "type Application name Pe"));
            Assert.Contains("label: Launch Pedigree from IxvaNix application on this device.", AppHarness.ScreenAfter(output, "tap Link App"));
            var launched = AppHarness.ScreenAfter(output, "tap Launch Pedigree");
            Assert.Contains("[activity] Intent { act=android.intent.action.MAIN", launched);
            Assert.Contains("cmp=edu.ndsu.cnse.pedigree.android.eobr/", launched);
            // Launching the provider leaves the app on Login.
            Assert.Contains("== LoginPage (LoginNavigation", launched);
        }
    }
}
