/*
 * Implements the Android side of INativeInteractionService and registers it with the Xamarin.Forms
 * dependency service. Its methods start other apps or URLs through intents on the application
 * context, move this app's task to the front or back, and check and request overlay and runtime
 * permissions. They also read a VIN through the bound Omnitracs service connection, look up app
 * labels, and send alert events as broadcasts. Most methods catch and log failures rather than
 * throwing. RequestDrawOverAppPermission builds on CheckForDrawOverAppPermission and
 * ForeGroundIxvaNix, and BroadcastEvent keeps a static table that throttles its logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Droid.Dependencies;
using Serilog;
using Application = Android.App.Application;
using IxvaNix.Bypass.Mobile.Core.Implementation.Permissions;
using Android;
using AndroidX.Core.Content;
using Permission = Android.Content.PM.Permission;

[assembly: Xamarin.Forms.Dependency(typeof(IxvaNix.Bypass.Mobile.Droid.Services.NativeInteractionService))]
namespace IxvaNix.Bypass.Mobile.Droid.Services
{
    public class NativeInteractionService : INativeInteractionService
    {
        public NativeInteractionService()
        {
        }

        /// <summary>
        /// A null or empty packageId throws before any lookup. A package without a launch intent is
        /// skipped without notice, and failures while starting it are logged, not thrown.
        /// </summary>
        public void LaunchThirdPartyApp(string packageId)
        {
            if (string.IsNullOrEmpty(packageId))
                throw new ArgumentNullException(nameof(packageId));

            try
            {
                var startIntent = Application.Context.PackageManager.GetLaunchIntentForPackage(packageId);

                if (startIntent != null)
                {
                    // NewTask is needed because the application context, not an activity, starts
                    // the app. SingleTop reuses the target's top activity instead of stacking a
                    // copy.
                    startIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
                    Application.Context.StartActivity(startIntent);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error launching third party app");
            }
        }

        /// <summary>
        /// A package counts as installed only when it has a launch intent, so an installed app
        /// without a launcher activity reports false.
        /// </summary>
        private bool IsPackageInstalled(string packageId)
        {
            try
            {
                var startIntent = Application.Context.PackageManager.GetLaunchIntentForPackage(packageId);
                if (startIntent != null)
                    return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error checking if package is installed");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        public string GetVinFromThirdPartyApp(TelematicProviderConfiguration config)
        {
            Log.Debug("Provider: {Provider}, PackageName: {PackageName}, IsBound: {IsBound}", config.Provider, config.PackageName, OmnitracsServiceConnection.CurrentXRSConnection?.IsBound.ToString() ?? "Null");
            // A VIN is read only for the Omnitracs provider, and only when its package is
            // installed and the shared XRS connection exists and is bound. Every other case
            // returns null.
            if (config.Provider == TelematicsProvider.Omnitracs)
            {
                if (IsPackageInstalled(config.PackageName))
                {
                    var serviceIsBound = OmnitracsServiceConnection.CurrentXRSConnection?.IsBound ?? false;
                    if (serviceIsBound)
                    {
                        return OmnitracsServiceConnection.CurrentXRSConnection.GetVin();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true only when it actually moved this app's task to the front. An app already in
        /// the foreground, no matching task, or an exception all give false.
        /// </summary>
        public bool ForeGroundIxvaNix()
        {
            try
            {
                var activityManager = (ActivityManager) Application.Context.GetSystemService(Context.ActivityService);
                // AppTasks lists the calling app's own tasks; the first one whose top activity
                // belongs to com.ixvanix.motion is chosen.
                var ixvanixMotionTask = activityManager?.AppTasks?.Where(appTask =>
                    appTask.TaskInfo?.TopActivity?.PackageName == "com.ixvanix.motion").FirstOrDefault();
                
                if (ixvanixMotionTask != null)
                {
                    // If the app is already on screen, it is left alone and the method reports
                    // false.
                    if (MainActivity.IsInForeground)
                    {
                        Log.ForContext("IsAlreadyInForeground", true)
                            .ForContext("Message", $"Validations passed")
                            .Information("Foreground Attempted");
                        return false;
                    }
                    Log.ForContext("IsAlreadyInForeground", false)
                        .ForContext("Message", $"Validations passed")
                        .Information("Foreground Attempted");
                    ixvanixMotionTask.MoveToFront();
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error moving IxvaNix to front");
            }

            // Reached when no matching task was found or an exception was caught.
            Log.ForContext("Message", $"Failed to move IxvaNix to front")
                .Information("Foreground Attempted");
            return false;
        }

        public void BackgroundIxvaNix()
        {
            try
            {
                Log.Debug("Backgrounding IxvaNix");
                // MoveTaskToBack(true) sends the whole task back even if the current activity is
                // not its root. A null current activity throws, and the exception is logged here.
                Xamarin.Essentials.Platform.CurrentActivity.MoveTaskToBack(true);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error moving IxvaNix to background");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Below SDK 23 overlay drawing is granted at install, so true is returned. An exception
        /// gives false. The method contains no await and completes synchronously.
        /// </summary>
        public async Task<bool> CheckForDrawOverAppPermission()
        {
            try
            {
                if ((int) Build.VERSION.SdkInt >= 23)
                {
                    return Android.Provider.Settings.CanDrawOverlays(Application.Context);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error checking for draw over app permission");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// Returns at once if permission is already held. Otherwise it opens the system
        /// overlay-permission screen, polls for the result, and brings the app back to the front on
        /// success.
        /// </summary>
        public async Task<bool> RequestDrawOverAppPermission()
        {
            try
            {
                var hasPermission = await CheckForDrawOverAppPermission();
                if (hasPermission)
                    return true;

                {
                    var intent = new Intent("android.settings.action.MANAGE_OVERLAY_PERMISSION");
                    intent.AddFlags(ActivityFlags.NewTask);
                    Application.Context.StartActivity(intent);

                    // If the screen opens at time t, checks run about once a second until
                    // permission appears or the clock passes t + 30 s, which is roughly 30 checks
                    // at most. The last check result is returned.
                    var currentTime = DateTime.Now;
                    var maxTime = currentTime.AddSeconds(30);
                    while (!hasPermission && DateTime.Now < maxTime)
                    {
                        await Task.Delay(1000);
                        hasPermission = await CheckForDrawOverAppPermission();
                    }

                    if (hasPermission)
                        ForeGroundIxvaNix();

                    return hasPermission;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error requesting draw over app permission");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// The URL goes to whichever app handles ACTION_VIEW for it. Without a handler,
        /// StartActivity throws and the exception reaches the caller, since nothing here catches
        /// it.
        /// </summary>
        public Task LaunchRawUrl(string url)
        {
            Log.Warning("Launching raw url {Url}", url);
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            var flags = ActivityFlags.NewTask | ActivityFlags.ClearTop;
            intent.SetFlags(flags);
            Application.Context.StartActivity(intent);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Anything other than a PendingIntent is ignored, and a cancelled pending intent only
        /// produces a warning.
        /// </summary>
        public void SendPendingIntent(object oIntent)
        {
            try
            {
                (oIntent as PendingIntent)?.Send();
            }
            catch (PendingIntent.CanceledException e)
            {
                Log.Warning(e, "Pending intent was cancelled");
            }
        }

        /// <summary>
        /// A permission counts as permanently blocked when Xamarin.Essentials reports Denied and at
        /// least one matching Android permission is neither granted nor eligible for a rationale.
        /// Any other status returns false. An unsupported T throws inside the try, so it is logged
        /// and yields true, like any other error.
        /// </summary>
        public async Task<bool> IsPermissionPermanentlyBlocked<T>() where T : Xamarin.Essentials.Permissions.BasePermission, new()
        {
            try
            {
                var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<T>();
                if (status != Xamarin.Essentials.PermissionStatus.Denied)
                    return false;

                string[] androidPermissionStrings;
                var type = typeof(T);
                // Both notification permission types map to the same POST_NOTIFICATIONS string.
                if (type == typeof(NotificationsPermission) || type == typeof(NotificationPermission))
                {
                    androidPermissionStrings = new[] { global::Android.Manifest.Permission.PostNotifications };
                }
                else if (type == typeof(Xamarin.Essentials.Permissions.LocationAlways))
                {
                    // LocationAlways also checks background location, so a block on any one of the
                    // three strings is enough.
                    androidPermissionStrings = new[]
                    {
                        Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessCoarseLocation,
                        Manifest.Permission.AccessBackgroundLocation
                    };
                }
                else if (type == typeof(Xamarin.Essentials.Permissions.LocationWhenInUse))
                {
                    androidPermissionStrings = new[]
                    {
                        Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation
                    };
                }
                else if (type == typeof(Xamarin.Essentials.Permissions.Camera))
                {
                    androidPermissionStrings = new[]
                    {
                        Manifest.Permission.Camera
                    };
                }
                else if (type == typeof(Xamarin.Essentials.Permissions.StorageRead))
                {
                    androidPermissionStrings = new[]
                    {
                        Manifest.Permission.ReadExternalStorage
                    };
                }
                else if (type == typeof(Xamarin.Essentials.Permissions.StorageWrite))
                {
                    androidPermissionStrings = new[]
                    {
                        Manifest.Permission.WriteExternalStorage
                    };
                }
                else
                {
                    throw new ArgumentException($"The passed in type is not supported. T: {typeof(T)}", nameof(T));
                }
                
                foreach (var permissionString in androidPermissionStrings)
                {
                    var isGranted = ContextCompat.CheckSelfPermission(Xamarin.Essentials.Platform.CurrentActivity,
                                       permissionString) == Permission.Granted;
                    var shouldShowRationale = AndroidX.Core.App.ActivityCompat.ShouldShowRequestPermissionRationale(
                        Xamarin.Essentials.Platform.CurrentActivity, permissionString);

                    Log.Debug(
                        "Checking IsPermissionPermanentlyBlocked(). Android Permission: {PermissionString}. isGranted: {IsGranted}. shouldShowRationale: {ShouldShowRationale}",
                        permissionString, isGranted, shouldShowRationale);

                    // Example: fine and coarse location granted but background location not
                    // granted with no rationale returns true when the loop reaches the background
                    // string.
                    if (!isGranted && !shouldShowRationale)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error checking if permission is permanently blocked");
            }

            return true;
        }

        /// <summary>
        /// Get the app name based on package name.
        /// </summary>
        /// 
        /// <example>
        /// GetAppLabel("com.ixvanix.bypass") returns IxvaNix.
        /// GetAppLabel("com.android.chrome") returns Chrome.
        /// </example> 
        public string GetAppLabel(string packageName)
        {
            try
            {
                // Blank names return null without using PackageManager. An unknown package makes
                // GetApplicationInfo throw, which is logged and yields null.
                if (string.IsNullOrWhiteSpace(packageName))
                {
                    return null;
                }
                
                var packageInfo =
                    Application.Context.PackageManager?.GetApplicationInfo(packageName,
                        0);
                return Application.Context.PackageManager?.GetApplicationLabel(packageInfo);

            }
            catch (Exception e)
            {
                Log.Error(e, "Error getting app label");
            }

            return null;
        }

        /// <summary>
        /// Sends the event as a broadcast with the given action. Each field is copied into an
        /// extra; enums are sent as their names and Priority as an int.
        /// </summary>
        public void BroadcastEvent(IBroadcastEvent evt, string intentAction = "com.ixvanix.motion.Event")
        {
			var intent = new Intent(intentAction);
			intent.PutExtra("Id", evt.Id);
            intent.PutExtra("Priority", (int) evt.Priority);
            intent.PutExtra("Name", evt.Name);
            intent.PutExtra("AlertType", evt.AlertType.ToString());
            intent.PutExtra("AlertTypeCategory", evt.AlertTypeCategory);
            intent.PutExtra("EnterOrExit", evt.EnterOrExit.ToString());
            intent.PutExtra("AlertData", evt.AlertData);
            intent.PutExtra("DisplayText1", evt.DisplayText1);
            intent.PutExtra("DisplayText2", evt.DisplayText2);
            intent.PutExtra("DisplayText3", evt.DisplayText3);
            // A short marker stands in for the image while the intent is logged, so the Base64
            // data stays out of the logs. The real image is put back just before sending.
            intent.PutExtra("AlertImageBase64", string.IsNullOrEmpty(evt.AlertImageBase64) ? "NULL" : "IMAGE");
            intent.PutExtra("MilesRemaining", evt.MilesRemaining);

            // Only the Update action is throttled. It is logged when there is no earlier time or
            // more than 60 s of ticks have passed; for example, a previous log at T suppresses an
            // update at T+45 s but not one at T+61 s. The broadcast itself is sent every time.
            if (intentAction != "com.ixvanix.motion.Event.Update" ||
                !LastBroadcastTime.TryGetValue(intentAction, out var lastBroadcast) ||
                DateTime.UtcNow.Ticks - lastBroadcast > TimeSpan.FromSeconds(60).Ticks)
            {
                LastBroadcastTime[intentAction] = DateTime.UtcNow.Ticks;
                Log.Warning("Broadcasting intent {Intent} with current alert {Id}", intent.ToString(), evt.Id);
                Log.Verbose("Broadcasting intent {Intent} with extras {extras}", intent.ToString(), intent.Extras?.ToString() ?? "NULL");
            }

            intent.PutExtra("AlertImageBase64", evt.AlertImageBase64); 
            Application.Context.SendBroadcast(intent);
        }

        /// <summary>
        /// Maps each intent action to the UtcNow tick count of its last logged broadcast. It is
        /// static, so all instances share it, and only the Update entry is ever read.
        /// </summary>
        private static Dictionary<string, long> LastBroadcastTime = new Dictionary<string, long>();
    }
}
