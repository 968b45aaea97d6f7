using Xunit;

namespace IxvaNix.Bypass.Mobile.Tests
{
    /// <summary>Sign in, choose the vehicle, accept the EULA, reach Landing; signed in at the next start; sign out.</summary>
    public class SignInJobTests : IClassFixture<BackendProcess>
    {
        readonly BackendProcess _backend;

        public SignInJobTests(BackendProcess backend) => _backend = backend;

        /// <summary>
        /// The permission is given by its short name here.
        /// </summary>
        const string Setup = "permission SYSTEM_ALERT_WINDOW granted\nwait 3000\n";

        [Fact]
        public void SignInChoosesTheVehicleAcceptsTheEulaAndStaysSignedInUntilSignOut()
        {
            var data = AppHarness.NewDataFolder();

            var output = AppHarness.RunPhone(_backend, Setup +
                "type UsernameEntry driver1\ntype PasswordEntry Passw0rd!\ntap ShowHidePasswordButton\ntap ShowHidePasswordButton\ntap LoginButton\ntap ViewAgreementButton\n" +
                "scroll https://cdn.example/eula/mobile-app-eula.html\ntap AgreeButton\ntype VehicleSearchBar 1002\nselect IXV1002\nwait 3000\nquit\n", data);
            // A second run on the same data folder, starting signed in.
            var restart = AppHarness.RunPhone(_backend, Setup + "tap Log Out\nquit\n", data);

            // The password is hidden as it is typed; Show / Hide Password shows it and hides it again.
            const string Masked = "entry[PasswordEntry]: \"*********\" (placeholder Password, password)";
            Assert.Contains(Masked, TripJob.After(output, "type PasswordEntry Passw0rd!"));
            // The newline right after the placeholder shows the password flag is gone.
            Assert.Contains("entry[PasswordEntry]: \"Passw0rd!\" (placeholder Password)\n", TripJob.After(output, "tap ShowHidePasswordButton"));
            // The second tap hides it again.
            Assert.Contains(Masked, TripJob.After(output, "tap ShowHidePasswordButton", 2));
            Assert.Contains("grant_type=password&username=driver1", _backend.Log);
            Assert.Contains("GET telemetry-api.example/vehicles", _backend.Log);
            Assert.Contains("POST registry-api.example/api/v1/eula", _backend.Log);
            Assert.Contains("list[VehicleList] (1 items)", output);
            Assert.Contains("== LandingPage (MainNavigation", output);
            Assert.Contains("label[PlateNumberLabel]: License Plate: IXV1002", output);
            Assert.Contains("label[BaseStateLabel]: Base State: IA", output);
            // The next start goes past Login; sign out returns there with the last username.
            var signOut = restart.IndexOf("> tap Log Out");
            Assert.Contains("== LandingPage", restart.Substring(0, signOut));
            Assert.DoesNotContain("LoginPage", restart.Substring(0, signOut));
            Assert.Contains("entry[UsernameEntry]: \"driver1\"", restart.Substring(signOut));
        }

        [Fact]
        public void AWrongPasswordShowsTheSignInError()
        {
            var output = AppHarness.RunPhone(_backend, Setup + "type UsernameEntry driver1\ntype PasswordEntry Wr0ngPassword\ntap LoginButton\nwait 1000\nquit\n");

            Assert.Contains("label[LoginErrorMessage]: The user name or password is incorrect.", output);
            Assert.DoesNotContain("MainNavigation", output);
        }

        [Fact]
        public void AnEmptyPasswordShowsTheValidationMessageAndSendsNothing()
        {
            // A username used nowhere else, so its absence from the shared backend log ties to
            // this run.
            var output = AppHarness.RunPhone(_backend, Setup + "type UsernameEntry emptycheck\ntap ShowHidePasswordButton\ntap LoginButton\nquit\n");

            // With no password, Show / Hide Password leaves the entry hidden.
            Assert.Contains("entry[PasswordEntry]: \"\" (placeholder Password, password)", AppHarness.ScreenAfter(output, "tap ShowHidePasswordButton"));
            Assert.Contains("label[LoginErrorMessage]: Password is required", output);
            Assert.DoesNotContain("username=emptycheck", _backend.Log);
        }
    }
}
