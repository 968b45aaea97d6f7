/*
 * Reacts to a vehicle-information broadcast by asking each discovered OpenCab provider for a VIN
 * and, when one is found, posting a notification that opens the app with the first provider's
 * package and VIN. When the Forms app is running, the notification is skipped if the app is
 * already in driving mode with a stored VIN matching a discovered one. When the Forms app is not
 * running, services are built directly instead of resolved from the container. If no VIN is found
 * on the stopped-app path, it exits driving mode when a router can be resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Serilog;
using IxvaNix.Bypass.Mobile.Core;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Routing;
using IxvaNix.Bypass.Mobile.Droid.Dependencies.OpenCab;
using IxvaNix.Bypass.Mobile.Droid.Extensions;
using IxvaNix.Bypass.Mobile.Droid.Helpers;
using IxvaNix.Bypass.Mobile.Droid.Models;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace IxvaNix.Bypass.Mobile.Droid.BroadcastReceivers.OpenCab
{
    [BroadcastReceiver(Name = "com.ixvanix.motion.VehicleInformationChangedReceiver", Exported = true, Enabled = true)]
    [IntentFilter(new[] { "com.opencabstandard.VEHICLE_INFORMATION_CHANGED" })]
    public class VehicleInformationChangedReceiver : BroadcastReceiver
    {
        // Fixed notification id, so each new notification from this receiver replaces the previous
        // one.
        private const int NotificationCode = 959522721;
        private const int LauncherRequestCode = 185651487;

        // Declared async void, so OnReceive returns to the system at the first incomplete await
        // and the remaining work runs after that.
        public override async void OnReceive(Context context, Intent intent)
        {
            Log.Warning("Intent Received: {intent}", intent?.ToString() ?? "null");
            Log.Debug("Intent extras {Extras}", intent?.ExtrasToString());
            // Sampled once; this decides which of the two scenarios runs.
            var isAppRunning = Application.Current != null;
            MainApplication.Instance?.LogIntent(intent, nameof(VehicleInformationChangedReceiver), null);
            if (isAppRunning)
            {
                Log.Debug("App is running");
                await HandleAppIsRunningScenario(context);
            }
            else
            {
                await HandleAppStoppedScenario(context);
            }
        }

        private async Task HandleAppIsRunningScenario(Context context)
        {
            var drivingModeRouter = GetRuntimeDependency<IDrivingModeRouter>();
            // Null only when Application.Current is null, in which case the stopped-app path takes
            // over.
            var authService = GetAuthenticationService();
            if (authService == null)
            {
                await HandleAppStoppedScenario(context);
                return;
            }

            var appSettingsService = GetAppSettingsService();
            var vinSettingTask = appSettingsService.GetGlobalSetting(AppConstants.Settings.Vin);
            var isDriveModeTask = drivingModeRouter.CheckIsInDrivingMode();
            var fetchVinListTask = GetAvailableOpenCabVinNumbers();
            // The setting lookup, the driving-mode check and the provider scan run concurrently;
            // their results are read only after all three complete.
            await Task.WhenAll(isDriveModeTask,
                fetchVinListTask,
                vinSettingTask);
            var vinList = await fetchVinListTask;
            // No provider reported a VIN: nothing is posted, and driving mode is left as it is.
            if (!vinList.Any())
                return;
            var currentVin = (await vinSettingTask)?.Value;
            // The match is a case-insensitive substring test: a stored VIN of "abc123" matches a
            // provider VIN of "XABC123". An empty or null stored VIN never matches.
            var sameVin = !string.IsNullOrEmpty(currentVin) &&
                          vinList.Any(tsp => tsp.Vin.Contains(currentVin, StringComparison.InvariantCultureIgnoreCase));
            var isDriveMode = await isDriveModeTask;
            if (isDriveMode && sameVin)
                return;//already connected to the same vehicle

            // Only the first provider with a VIN is offered, in scan order.
            NotifyUser(context, vinList.First());
        }


        private async Task HandleAppStoppedScenario(Context context)
        {
            Log.Debug("App is NOT running");
            var vinList = await GetAvailableOpenCabVinNumbers();
            if (vinList.Any())
                NotifyUser(context, vinList.First());
            else
            {
                // The router resolves only while the Forms app exists, so with no app running this
                // exit step is skipped.
                var drivingModeRouter = GetRuntimeDependency<IDrivingModeRouter>();
                if (drivingModeRouter != null)
                    await drivingModeRouter.ExitDrivingMode(true);
            }
        }

        // Providers are queried one after another; any returning a blank or whitespace VIN are
        // left out, so the list may be empty.
        private async Task<IList<(string PackageAppId, string Vin)>> GetAvailableOpenCabVinNumbers()
        {
            List<(string PackageAppId, string Vin)> vinList = new List<(string PackageAppId, string Vin)>();
            var opencab = GetOpenCabTelematicsService();
            Log.Debug("Scan for providers");
            var providers = await opencab.ScanForProviders();
            foreach (var provider in providers)
            {
                Log.Debug($"Found provider: {provider}");
                var vin = await opencab.GetVinIdentifier(provider.PackageName);
                if (string.IsNullOrWhiteSpace(vin))
                    Log.Debug("Vin NOT found");
                else
                {
                    Log.Debug("Vin found: " + vin);
                    vinList.Add((provider.PackageName, vin));
                }
            }

            return vinList;
        }

        // The launch intent carries the OpenCab ignition-on event, the OpenCab provider, the
        // package id, the VIN and the notification id, so the app receives everything needed to
        // act on this vehicle.
        private void NotifyUser(Context context, (string PackageAppId, string Vin) openCabIdentity)
        {
            var notificationManger = GetLocalNotificationManager();
            var notification = NotificationHelper.BuildNotificationToLaunchIxvanixApp(context, "Ixvanix Ready",
                "Click to open Ixvanix and start driving mode", LauncherRequestCode, intent =>
                {
                    intent.PutOpenCabEvent(OpenCabEvent.MainIgnitionOn);
                    intent.PutIntegrationPartner(TelematicsProvider.OpenCab);
                    intent.PutOpenCabPackageId(openCabIdentity.PackageAppId);
                    intent.PutVin(openCabIdentity.Vin);
                    intent.PutNotificationId(NotificationCode);
                });
            NotificationHelper.Notify(context, NotificationCode, notification);
        }

        private IAuthenticationService GetAuthenticationService()
        {
            return Application.Current == null
                ? null
                : FreshMvvm.FreshIOC.Container.Resolve<IAuthenticationService>();
        }

        // These getters fall back to directly constructed implementations when the Forms app is
        // absent, except the authentication service above, which is then null.
        private ILocalNotificationManager GetLocalNotificationManager()
        {
            return Application.Current == null
                ? new Dependencies.LocalNotificationManager()
                : FreshMvvm.FreshIOC.Container.Resolve<ILocalNotificationManager>();
        }

        private T GetRuntimeDependency<T>() where T : class
        {
            if (Application.Current == null)
                return null;
            return FreshMvvm.FreshIOC.Container.Resolve<T>();
        }

        private IOpenCabTelematicsService GetOpenCabTelematicsService()
        {
            return Application.Current == null
                ? new OpenCabIntegrationService()
                : FreshMvvm.FreshIOC.Container.Resolve<IOpenCabTelematicsService>();
        }

        private IAppSettingsService GetAppSettingsService()
        {
            // Builds the settings service over a new SQLite connection service when no container
            // is available.
            return Application.Current == null
                ? new Core.Implementation.Services.AppSettingsService(new Core.Implementation.Repositories.AppSettingsRepository(new Dependencies.SQLiteConnectionService()))
                : FreshMvvm.FreshIOC.Container.Resolve<IAppSettingsService>();
        }
    }
}
