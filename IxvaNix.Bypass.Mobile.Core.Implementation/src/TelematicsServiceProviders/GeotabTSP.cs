/*
 * Telematics provider built from the URI that launched the app. The constructor takes the VIN and
 * session details from the URI's query string. LaunchTSP returns the user to the provider app and
 * adds an add-in segment to the deep link when an add-in name was passed.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using Serilog;
using Xamarin.Forms;
using static System.Web.HttpUtility;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.TelematicsServiceProviders
{
    public class GeotabTSP : BaseTSP
    {
        public string AddInName { get; private set; }

        // login properties
        public string SessionId { get; private set; }

        public string Username { get; private set; }
        public string DeviceName { get; private set; }
        public string Database { get; private set; }
        public string ApiServer { get; private set; }

        public GeotabTSP(TelematicProviderConfiguration configuration, System.Uri uri)
            : base(configuration)
        {
            // A query key that is missing leaves the matching property null.
            var parsedUri = ParseQueryString(uri.Query);
            VIN = parsedUri["vin"];
            Username = parsedUri["userName"];
            SessionId = parsedUri["sessionId"];
            DeviceName = parsedUri["deviceName"];
            Database = parsedUri["database"];
            ApiServer = parsedUri["server"];
            AddInName = parsedUri["addinName"];

            // A path ending in "station" skips the return on drive mode and instead launches the
            // provider when the alert queue clears.
            if (uri.LocalPath.EndsWith("station"))
            {
                Log.Debug("Not returning to TSP as we are launched from a site trigger");

                ReturnToTSPOnDriveMode = ReturnToTspBehavior.DoNothing;
                ReturnToTSPOnAlertQueueCleared = ReturnToTspBehavior.LaunchTSP;
            }
        }

        protected override async Task LaunchTSP(ReturnToTspBehavior toTspBehavior)
        {
            // Only DoNothing is honored. Any other behavior, BackgroundIxvaNix included, launches
            // the provider app.
            if (toTspBehavior == ReturnToTspBehavior.DoNothing)
            {
                return;
            }

            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                Log.ForContext("ReturnType", "Package").ForContext("ReturnValue", PackageName).Information("Launching TSP app");
                NativeInteractionService.LaunchThirdPartyApp(PackageName);
            }
            else
            {
                var deepLink = Configuration.LaunchDeepLink;
                if (!string.IsNullOrWhiteSpace(AddInName))
                {
                    var encodedColon = UrlEncode(":");
                    // Every "main" in the link is removed, then the add-in segment is appended
                    // with its colons URL-encoded: AddInName "X" appends
                    // addin,(addinName%3aX,isLinkFromIxvaNix%3a1).
                    deepLink = deepLink.Replace("main", "");
                    deepLink += $"addin,(addinName{encodedColon}{AddInName},isLinkFromIxvaNix{encodedColon}1)";
                }

                Log.ForContext("ReturnType", "DeepLink").ForContext("ReturnValue", deepLink).Information("Launching TSP app");
                await NativeInteractionService.LaunchRawUrl(deepLink);
            }
        }
    }
}
