/*
 * Shared base for telematics providers. It copies the provider configuration into properties and
 * sends the user back to the provider app when drive mode starts or the alert queue empties,
 * following the configured return behavior for each event. Subclasses override Initialize to fill
 * in VIN and may override LaunchTSP. Both handlers route through LaunchTSP, so overriding it
 * changes both.
 */
using System.Threading.Tasks;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.TelematicsServiceProviders;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using Serilog;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.TelematicsServiceProviders
{
    public class BaseTSP : ITSP
    {
        public TelematicsProvider TelematicsProvider { get; protected set; }
        public string VIN { get; set; } = string.Empty;
        public string Name { get; protected set; } = string.Empty;
        public ReturnToTspBehavior ReturnToTSPOnAlertQueueCleared { get; protected set; }
        public ReturnToTspBehavior ReturnToTSPOnDriveMode { get; protected set; }
        public string PackageName { get; protected set; }
        public TelematicProviderConfiguration Configuration { get; protected set; }

        /// <summary>
        /// Resolved from the container as each instance is created, before the constructor body
        /// runs.
        /// </summary>
        protected readonly INativeInteractionService NativeInteractionService = FreshIOC.Container.Resolve<INativeInteractionService>();

        /// <summary>
        /// Contains basic behavior related to launching access the TSP.
        /// This includes returning to drive mode and when all alerts are cleared from the queue.
        /// </summary>
        /// <param name="configuration"> The TSP Confuguration</param>
        public BaseTSP(TelematicProviderConfiguration configuration)
        {
            Configuration = configuration;
            ReturnToTSPOnAlertQueueCleared = configuration.ReturnToTSPOnAlertQueueCleared;
            ReturnToTSPOnDriveMode = configuration.ReturnToTSPOnDriveMode;
            PackageName = configuration.PackageName;
            this.TelematicsProvider = configuration.Provider;
            Name = configuration.Name;
        }

        /// <summary>
        /// Does nothing here; subclasses override it to obtain a VIN.
        /// </summary>
        public virtual Task Initialize() => Task.CompletedTask;

        public virtual async Task HandleOnDriveMode()
        {
            Log.Debug("Handling OnDriveMode for TSP: {TSP} ReturnMode: {ReturnToTSPOnDriveMode}", Name, ReturnToTSPOnDriveMode);
            await LaunchTSP(ReturnToTSPOnDriveMode);
        }

        public virtual async Task HandleOnAlertQueueCleared()
        {
            Log.Debug("Handling OnAlertQueueCleared for TSP: {TSP}, ReturnMode: {ReturnToTSPOnAlertQueueCleared}", Name, ReturnToTSPOnAlertQueueCleared);
            await LaunchTSP(ReturnToTSPOnAlertQueueCleared);
        }

        protected virtual async Task LaunchTSP(ReturnToTspBehavior toTspBehavior)
        {
            // With LaunchTSP on Android and a package name set, that package is opened. Otherwise
            // the configured deep link is opened, and with neither nothing happens.
            // BackgroundIxvaNix only moves this app to the background.
            switch (toTspBehavior)
            {
                case ReturnToTspBehavior.LaunchTSP:
                    {
                        if (Device.RuntimePlatform == Device.Android && !string.IsNullOrWhiteSpace(PackageName))
                        {
                            Log.ForContext("ReturnType", "Package").ForContext("ReturnValue", PackageName).Information("Launching TSP app");
                            NativeInteractionService.LaunchThirdPartyApp(PackageName);
                        }
                        else if (!string.IsNullOrWhiteSpace(Configuration.LaunchDeepLink))
                        {
                            Log.ForContext("ReturnType", "DeepLink").ForContext("ReturnValue", Configuration.LaunchDeepLink).Information("Launching TSP app");
                            await NativeInteractionService.LaunchRawUrl(Configuration.LaunchDeepLink);
                        }

                        break;
                    }
                case ReturnToTspBehavior.BackgroundIxvaNix:
                    {
                        Log.ForContext("ReturnType", "MoveToBack").Information("Launching TSP app");
                        NativeInteractionService.BackgroundIxvaNix();
                        break;
                    }
                case ReturnToTspBehavior.DoNothing:
                // DoNothing and any unlisted value leave the app as it is.
                default:
                    break;
            }
        }

        /// <summary>
        /// Name appears in parentheses only when non-empty: Name "A" and VIN "V1" give the provider
        /// value followed by "(A) VIN: V1".
        /// </summary>
        public override string ToString() => $"{TelematicsProvider}{(string.IsNullOrEmpty(Name) ? "" : $"({Name})")} VIN: {VIN}";
    }
}
