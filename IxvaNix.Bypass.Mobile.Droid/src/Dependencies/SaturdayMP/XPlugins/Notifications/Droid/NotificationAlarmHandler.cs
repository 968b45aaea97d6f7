/*
 * Alarm receiver that turns an intent's title, message and optional icon into a high-priority
 * notification. Tapping it opens the app's launcher activity with the same action and extras.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.App;

namespace IxvaNix.Bypass.Mobile.Droid.Dependencies.SaturdayMP.XPlugins.Notifications.Droid
{
    [BroadcastReceiver]
    class NotificationAlarmHandler : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var message = intent.GetStringExtra("message");
            var title = intent.GetStringExtra("title");

            var fullScreenIntent = new Intent();
            // The full-screen pending intent wraps an Intent with no target or extras.
            var pendingIntent = PendingIntent.GetActivity(context, 0, fullScreenIntent, PendingIntentFlags.Immutable);

            string channelId = "";
            // Channels exist from API 26; below that the channel id stays empty.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                channelId = GetNotificationChannelId();
            }

            var builder = new NotificationCompat.Builder(Application.Context, channelId)
                .SetDefaults((int)NotificationDefaults.All)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(intent.GetIntExtra("icon", Resource.Mipmap.notification))
                .SetPriority(NotificationCompat.PriorityMax)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                .SetVibrate(new long[] { 100, 1000, 100 })
                .SetLights(global::Android.Resource.Color.White, 2000, 2000)
                .SetFullScreenIntent(pendingIntent, true)
                .SetAutoCancel(true);

            var appIntent =
                Application.Context.PackageManager.GetLaunchIntentForPackage(Application.Context.PackageName);
            appIntent.SetAction(intent.Action);
            appIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
            appIntent.PutExtras(intent.Extras);

            // Request code 0 with UpdateCurrent makes each alarm reuse one pending intent and
            // overwrite its extras with the latest ones.
            var resultPendingIntent =
                PendingIntent.GetActivity(Application.Context, 0, appIntent,
                    PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

            builder.SetContentIntent(resultPendingIntent);

            var notification = builder.Build();
            var notificationManager = NotificationManagerCompat.From(Application.Context);
            // With the fixed id 0, a new alarm notification replaces the previous one instead of
            // stacking.
            notificationManager.Notify(0, notification);
        }

        /// <summary>
        /// Registers the channel on every call and returns its id; registering an id that already
        /// exists keeps the user's settings for it.
        /// </summary>
        private string GetNotificationChannelId()
        {
            NotificationChannel channel = new NotificationChannel("motion_background_service",
                "MOTION Notifications",
                NotificationImportance.Default);
            channel.LightColor = global::Android.Resource.Color.DarkerGray;
            channel.LockscreenVisibility = NotificationVisibility.Private;

            NotificationManager service = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;
            service.CreateNotificationChannel(channel);

            return "motion_background_service";
        }
    }
}
