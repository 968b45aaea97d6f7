using System.IO;
using Xunit;

namespace IxvaNix.Bypass.Mobile.Tests
{
    /// <summary>What telematics apps send the phone: OpenCab, wheels in motion and Omnitracs, each through a broadcast the phone delivers.</summary>
    public class ReceiversJobTests : IClassFixture<BackendProcess>
    {
        /// <summary>
        /// Grants draw-over before start; the wheels-in-motion test leaves this out and cancels the
        /// prompt instead.
        /// </summary>
        const string Setup = "permission android.permission.SYSTEM_ALERT_WINDOW granted\n";

        readonly BackendProcess _backend;

        public ReceiversJobTests(BackendProcess backend) => _backend = backend;

        [Fact]
        public void OpenCabVehicleChangePostsTheReadyNotificationWhoseTapDrivesThatVin()
        {
            const string changed = "broadcast com.opencabstandard.VEHICLE_INFORMATION_CHANGED";
            // The second change carries again=true and comes after the notification has been
            // tapped and driving mode opened.
            var output = AppHarness.RunPhone(_backend, Setup + "opencab com.example.eld 3AKJHHDR2NSNB5678 Example ELD\nwait 2000\n"
                + changed + "\ntapnotification 959522721\nwait 3000\n" + changed + " again=true\nquit\n");

            // The notification must be posted straight after the broadcast, before any other
            // command.
            Assert.Contains("> " + changed + "\n[notification 959522721] Ixvanix Ready: Click to open Ixvanix and start driving mode", output);
            // OpenCab is logged as integration partner 3, with the package and VIN taken from the
            // opencab setup line.
            Assert.Contains("Intent_OpenCabEvent=1, Intent_IntegrationPartner=3, Intent_OpenCabPackageId=com.example.eld, Intent_VIN=3AKJHHDR2NSNB5678, Intent_NotificationId=959522721", output);
            Assert.Contains("== DrivingModePage (MainNavigation", AppHarness.ScreenAfter(output, "wait 3000"));
            // The backend must have issued a provider token for the VIN the notification carried.
            Assert.Contains("grant_type=tsp_hmac&vin=3AKJHHDR2NSNB5678&tsp_id=OPENCAB", _backend.Log);
            // A repeated change while already driving posts no new notification.
            Assert.DoesNotContain("[notification", AppHarness.ScreenAfter(output, changed + " again=true"));
        }

        [Fact]
        public void OpenCabDriverLoginAndLogoutAreLogged()
        {
            // One action has the org. prefix and the other com.; both must reach
            // IdentityChangedReceiver.
            var output = AppHarness.RunPhone(_backend, Setup + "wait 1000\nbroadcast org.opencabstandard.ACTION_DRIVER_LOGIN\nbroadcast com.opencabstandard.ACTION_DRIVER_LOGOUT\nquit\n");

            Assert.Contains("IntentSource=IdentityChangedReceiver, Intent_Action=org.opencabstandard.ACTION_DRIVER_LOGIN", output);
            Assert.Contains("IntentSource=IdentityChangedReceiver, Intent_Action=com.opencabstandard.ACTION_DRIVER_LOGOUT", output);
        }

        [Fact]
        public void WheelsInMotionWithAVinOpensDrivingModeForThatProviderAndAsksTheLauncherWithoutDrawOver()
        {
            const string wheels = "broadcast com.ixvanix.tsp.WHEELS_IN_MOTION WheelsInMotion=";
            // Three broadcasts in turn: not moving, moving without a VIN, moving with a VIN; only
            // the last may open an activity.
            var output = AppHarness.RunPhone(_backend, "wait 2000\ntap CancelDrawOverButton\nsleep\n"
                + wheels + "false VIN=1XKYD49X5LJ401234 IntegrationPartner=2\n" + wheels + "true IntegrationPartner=2\n"
                + wheels + "true VIN=1XKYD49X5LJ401234 IntegrationPartner=2 launcherReceiverPackage=com.example.launcher launcherReceiverClass=.LaunchReceiver\nwait 3000\nquit\n");

            Assert.DoesNotContain("[activity]", AppHarness.ScreenAfter(output, wheels + "false"));
            Assert.DoesNotContain("[activity]", AppHarness.ScreenAfter(output, wheels + "true IntegrationPartner=2"));
            var moving = AppHarness.ScreenAfter(output, wheels + "true VIN=");
            // The launcher gets the action with .launcher appended, and the relative class
            // .LaunchReceiver is expanded against its package.
            Assert.Contains("[broadcast] Intent { act=com.ixvanix.tsp.WHEELS_IN_MOTION.launcher cmp=com.example.launcher/com.example.launcher.LaunchReceiver", moving);
            Assert.Contains("[activity] Intent { flg=0x34000000 cmp=com.ixvanix.motion/IxvaNix.Bypass.Mobile.Droid.MainActivity", moving);
            Assert.Contains("== DrivingModePage (MainNavigation", AppHarness.ScreenAfter(output, "wait 3000"));
            // Integration partner 2 is sent to the backend as PEDIGREE.
            Assert.Contains("\"TspId\":\"PEDIGREE\",\"Vin\":\"1XKYD49X5LJ401234\"}", _backend.Log);
        }

        [Fact]
        public void OmnitracsAssociationNotifiesDrivesTheVinItReportsAndUnassociationSignsOut()
        {
            var output = AppHarness.RunPhone(_backend, Setup + "omnitracs install 1FUJGLDR9MLMA9012 Truck 7\nwait 2000\nomnitracs associate\n"
                + "tapnotification 959522722\nwait 3000\nomnitracs unassociate\nquit\n");

            // The client id comes from the backend's registration reply.
            Assert.Contains("Registration with Omnitracs XRS api successful with client client-1", output);
            Assert.Contains("[notification 959522722] Omnitracs Vehicle Associated", AppHarness.ScreenAfter(output, "omnitracs associate"));
            Assert.Contains("== DrivingModePage (MainNavigation", AppHarness.ScreenAfter(output, "wait 3000"));
            Assert.Contains("grant_type=tsp_hmac&vin=1FUJGLDR9MLMA9012&tsp_id=OMNITRACS", _backend.Log);
            var unassociated = AppHarness.ScreenAfter(output, "omnitracs unassociate");
            Assert.Contains("Omnitracs Vehicle Disconnected", unassociated);
            // Unassociation signs the driver out to Login.
            Assert.Contains("== LoginPage (LoginNavigation", unassociated);
        }

        [Fact]
        public void OmnitracsCallbackAfterLogOutShowsTheSignInErrorInsteadOfIntegrating()
        {
            // Logs out first, so the callback arrives with no signed-in driver.
            var output = AppHarness.RunPhone(_backend, TripJob.ToLanding + "select IXV1002\nwait 3000\ntap Log Out\nwait 1000\n"
                + "broadcast com.omnitracs.mobile.sample.receiver.XrsCallbackReceived\nwait 2000\nquit\n");

            var callback = AppHarness.ScreenAfter(output, "wait 2000");
            Assert.Contains("== TelematicsIntegrationErrorPage", callback);
            Assert.Contains("label[AuthFailedErrorText]", callback);
        }

        [Fact]
        public void OmnitracsCallbackIntegratesTheNamedVehicleForTheSignedInDriver()
        {
            var seed = Path.Combine(AppHarness.NewDataFolder(), "seed.json");
            // A copy of the seed renames TRK-102 to INT-TEST, so the lookup in the log can only
            // come from this backend.
            File.WriteAllText(seed, File.ReadAllText(AppHarness.SeedPath).Replace("\"TRK-102\"", "\"INT-TEST\""));
            // A backend of its own, disposed at the end, leaves the shared one unchanged.
            using var backend = BackendProcess.WithSeed(seed);

            var output = AppHarness.RunPhone(backend, Setup + "wait 2000\ntype UsernameEntry driver1\ntype PasswordEntry Passw0rd!\ntap LoginButton\nwait 3000\n"
                + "broadcast com.omnitracs.mobile.sample.receiver.XrsCallbackReceived\nwait 2000\nquit\n");

            Assert.Contains("== DrivingModePage (MainNavigation", AppHarness.ScreenAfter(output, "wait 2000"));
            Assert.Contains("<-- 200 GET data-api-svc.example/omni/vehicle/INT-TEST", backend.Log);
            Assert.Contains("DeviceType=MobileOnly, DeviceId=880002", output);
        }
    }
}
