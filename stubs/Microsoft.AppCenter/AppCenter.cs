// Stands in for Microsoft.AppCenter: AppCenter.Start and SetUserId. Nothing is sent; each call is
// written as one "[appcenter]" line to the console's error stream, where the log goes. (Not to
// Serilog: the app's AppCenterLogger sink feeds Analytics.TrackEvent from Serilog.)
using System;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Microsoft.AppCenter.Analytics")]
[assembly: InternalsVisibleTo("Microsoft.AppCenter.Crashes")]

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>Starts the given services (Analytics, Crashes) by running their static constructors.</summary>
        public static void Start(string appSecret, params Type[] services)
        {
            foreach (var service in services)
                RuntimeHelpers.RunClassConstructor(service.TypeHandle);
            Write($"start {string.Join(", ", services.Select(s => s.Name))}");
        }

        public static void SetUserId(string userId)
        {
            Write($"user id {userId}");
        }

        internal static void Write(string line)
        {
            Console.Error.WriteLine($"[appcenter] {line}");
        }
    }
}
