/*
 * Handles wheels-in-motion broadcasts that carry a VIN and a provider. It ignores them when the
 * wheels flag is false or the VIN is blank, or when the app is already in driving mode for the
 * same provider and VIN. Otherwise it may ask an external launcher component to start the app,
 * then launches MainActivity with the broadcast's extras.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Serilog;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Routing;
using IxvaNix.Bypass.Mobile.Droid.Extensions;
using IxvaNix.Bypass.Mobile.Droid.Services;

namespace IxvaNix.Bypass.Mobile.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Name = "com.ixvanix.motion.WheelsInMotionReceiver", Exported = true, Enabled = true)]
    [IntentFilter(new[] { "com.ixvanix.tsp.WHEELS_IN_MOTION" })]
    public class WheelsInMotionReceiver : BaseBroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            // Short-circuits to false when the app is not running; a null router also yields
            // false.
            var isDriveMode = IsAppRunning && await (GetRuntimeDependency<IDrivingModeRouter>()?.CheckIsInDrivingMode() ?? Task.FromResult(false));
            Log.Warning("Receiving intent, IsAppRunning {IsAppRunning} IsDriveMode {isDriveMode}. Intent details: {Intent}",
                IsAppRunning,
                isDriveMode,
                intent?.ToString());
            
            Log.Debug("Intent extras {Extras}", intent?.ExtrasToString());

            MainApplication.Instance?.LogIntent(intent, nameof(WheelsInMotionReceiver), new Dictionary<string, string>
            {
                { "IsAppRunning", IsAppRunning.ToString() },
                { "IsDriveMode", isDriveMode.ToString() },
            });
            var isWheelsInMotion = intent?.GetBooleanExtra("WheelsInMotion", false) ?? false;
            var vin = intent?.GetVin();
            var tspType = intent.GetIntegrationPartner("IntegrationPartner");

            if (!isWheelsInMotion || string.IsNullOrWhiteSpace(vin))
            {
                Log.Debug("Wheels not in motion or invalid VIN. WheelsInMotion: {isWheelsInMotion}. Vin: {Vin} Returning.", isWheelsInMotion, vin?? "NULL");
                return;
            }

            if (isDriveMode)
            {
                var launchedTsp = GetRuntimeDependency<ITSPIntegrationService>().CurrentTSP;
                // The VIN comparison here is exact apart from case, unlike the substring match in
                // the OpenCab receiver.
                if (launchedTsp != null && launchedTsp.TelematicsProvider == tspType && string.Equals(launchedTsp.VIN, vin, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Debug("Already in drive mode with same vehicle and provider. Returning.");
                    return;
                }
            }
            
            
            var packageExtra = intent?.GetStringExtra("launcherReceiverPackage");
            var classExtra = intent?.GetStringExtra("launcherReceiverClass");

            // Both launcher extras must be present; the broadcast then goes explicitly to that
            // package and class with the VIN.
            if (!string.IsNullOrEmpty(packageExtra) && !string.IsNullOrEmpty(classExtra))
            {
                // The external launcher is asked only when the draw-over-apps permission check
                // returns false.
                if (!await new NativeInteractionService().CheckForDrawOverAppPermission())
                {
                    Intent launcherIntent = new Intent("com.ixvanix.tsp.WHEELS_IN_MOTION.launcher");
                    launcherIntent.SetComponent(ComponentName.CreateRelative(packageExtra, classExtra))
                        .PutExtra("VIN", vin);
                    Log.Warning("Requesting launch from {IntentLauncher} and receiver {IntentReceiver}",
                        packageExtra, classExtra);
                    context.SendBroadcast(launcherIntent);
                }
            }

            // Runs whether or not the launcher broadcast was sent; the incoming extras are copied
            // into a new Bundle and forwarded, with VIN and provider written on top of them.
            LaunchMainActivity(context, vin, tspType, new Bundle(intent.Extras));
        }
    }
}
