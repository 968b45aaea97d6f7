using Xunit;

namespace IxvaNix.Bypass.Mobile.Tests
{
    public class StartTests : IClassFixture<BackendProcess>
    {
        readonly BackendProcess _backend;

        public StartTests(BackendProcess backend) => _backend = backend;

        [Fact]
        public void TheAppStartsOnLoadingAndGoesToLoginWithNoSignedInUser()
        {
            // No draw-over permission is granted, so its prompt is cancelled first.
            var output = AppHarness.RunPhone(_backend, "tap CancelDrawOverButton\nwait 2000\nquit\n");

            Assert.Contains("== LoadingPage", output);
            Assert.Contains("== LoginPage (LoginNavigation", output);
            Assert.DoesNotContain("[main thread exception]", output);
        }
    }
}
