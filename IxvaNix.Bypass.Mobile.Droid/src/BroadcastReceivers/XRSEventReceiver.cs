/*
 * Handles callback events from the Omnitracs XRS app, reading a vehicle-association code from the
 * callback string. An associated code posts a notification that opens the app tagged as Omnitracs.
 * An unassociated code posts a local notification and, if the Forms app is running, sends a
 * sign-out request message. Any other payload is ignored.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Serilog;
using Xamarin.Forms;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Droid.Constants;
using IxvaNix.Bypass.Mobile.Droid.Extensions;
using IxvaNix.Bypass.Mobile.Droid.Helpers;
using IxvaNix.Bypass.Mobile.Droid.Models;
using IxvaNix.Bypass.Mobile.Droid.Services;
using Application = Xamarin.Forms.Application;

namespace IxvaNix.Bypass.Mobile.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Name = "com.ixvanix.motion.XRSEventReceiver", Exported = true, Enabled = true)]
    [IntentFilter(new[] { "com.xata.ignition.common.ipcevent.action.API_CALLBACK_EVENT_TRIGGERED" })]
    public class XRSEventReceiver : BroadcastReceiver
    {
        private readonly ILocalNotificationManager _localNotificationManager;
        private IBroadcastReceiverService _broadcastReceiverService;
        // Differs from the OpenCab receiver's id, so the two notifications don't replace each
        // other.
        private const int NotificationCode = 959522722;
        private const int LauncherRequestCode = 185651488;
        private readonly string OMNITRACS_PACKAGE_NAME = "com.xata.ignition";

        // Gets the local notification manager through a new BroadcastReceiverService rather than
        // from the container.
        public XRSEventReceiver()
        {
            _broadcastReceiverService = new BroadcastReceiverService();
            _localNotificationManager = _broadcastReceiverService.GetLocalNotificationManager();
        }

        private void NotifyUser(Context context)
        {
            // Tags the launch intent with the Omnitracs provider and this receiver's notification
            // id.
            void AddExtras(Intent intent)
            {
                intent.PutIntegrationPartner(TelematicsProvider.Omnitracs);
                intent.PutNotificationId(NotificationCode);
            }

            Bundle extras = new Bundle();
            Log.Warning("Omnitracs Vehicle Associated. Sending Notification");
            var notification = NotificationHelper.BuildNotificationToLaunchIxvanixApp(context,
                "Omnitracs Vehicle Associated",
                "Please foreground IxvaNix Application to enter driving mode.",
                LauncherRequestCode, AddExtras);
            NotificationHelper.Notify(context, NotificationCode, notification);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            MainApplication.Instance?.LogIntent(intent, nameof(XRSEventReceiver), null);
            var data = intent.GetStringExtra(XRSCommandConstants.STRING_CALLBACK_INTENT_EXTRA_NAME);
            Log.Debug("XRSCommandConstants.STRING_CALLBACK_INTENT_EXTRA_NAME: {extra}",
                data);
            var response = new XRSResponse(data);
            if (response.ResponseValues == null ||
                !response.ResponseValues.ContainsKey(XRSCommandConstants.VEHICLE_EVENT_ASSOCIATED_KEY)) return;
            var eventCode = response.ResponseValues[XRSCommandConstants.VEHICLE_EVENT_ASSOCIATED_KEY];
            // A code matching neither constant falls through with no action.
            if (eventCode == XRSCommandConstants.VEHICLE_ASSOCIATED_CODE)
            {
                Log.Information("XRS Vehicle Associated");
                NotifyUser(context);
            }
            else if (eventCode == XRSCommandConstants.VEHICLE_UNASSOCIATED_CODE)
            {
                Log.Information("XRS Vehicle Disconnected");
                _localNotificationManager.CreateNotification("Omnitracs Vehicle Disconnected", "Your vehicle is no longer connected to IxvaNix App.");
                // The sign-out message goes only to a running App instance; when the Forms app is
                // absent, only the local notification is shown.
                if (Application.Current != null)
                    MessagingCenter.Send((UI.App)Application.Current, "TSP_SIGNOUT_REQUESTED");
            }
        }
    }
}
