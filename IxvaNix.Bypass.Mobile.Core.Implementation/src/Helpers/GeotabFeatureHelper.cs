/*
 * Reads the app's launch URI once at startup and keeps Geotab launch details in static properties
 * for the rest of the app. Init is the only code here that sets Enabled, LaunchUri and the parsed
 * query values, so it must run before anything reads them. A URI that doesn't match leaves every
 * property as it was.
 */
using System;
using System.Web;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers
{
    public static class GeotabFeatureHelper
    {
        public static bool Enabled { get; private set; }
        public static bool AutoLaunchHandled { get; set; }
        public static Uri LaunchUri { get; private set; }
        public static string VehicleIdentificationNumber { get; private set; }
        public static string SessionId { get; private set; }
        public static string Username { get; private set; }
        public static string DeviceName { get; private set; }
        public static string Database { get; private set; }
        public static string ApiServer { get; private set; }
        public static bool LaunchedByGeotab { get; set; }
        public static bool BypassingDone { get; set; }

        /// <summary>
        /// Acts only when the URI is non-null, its host is "main" and its path begins with
        /// "/geotab". Any other input, including null, returns without touching any property.
        /// </summary>
        public static void Init(Uri launchUri)
        {
            if (launchUri != null && launchUri.Host == "main" && launchUri.AbsolutePath.StartsWith("/geotab"))
            {
                TelematicsMode.Current = "Geotab";
                Enabled = true;
                LaunchUri = launchUri;
                // LaunchUri must be assigned first, because ParseQueryString reads its query from
                // that property.
                ParseQueryString();

                // This is a narrower check inside the "/geotab" one. A path of "/geotab/station"
                // enables the feature and sets both launch flags, while "/geotab" alone only
                // enables it.
                if (launchUri.AbsolutePath.StartsWith("/geotab/station"))
                {
                    // Handle Geotab Device auto launch
                    LaunchedByGeotab = true;
                    AutoLaunchHandled = true;
                }
            }
        }

        static void ParseQueryString()
        {
            // A key missing from the query gives null through the collection indexer, so each
            // property below may be null. Present values are URL-decoded.
            var queryParams = HttpUtility.ParseQueryString(LaunchUri.Query);
            VehicleIdentificationNumber = queryParams["vin"];
            Username = queryParams["userName"];
            SessionId = queryParams["sessionId"];
            DeviceName = queryParams["deviceName"];
            Database = queryParams["database"];
            ApiServer = queryParams["server"];
        }
    }
}
