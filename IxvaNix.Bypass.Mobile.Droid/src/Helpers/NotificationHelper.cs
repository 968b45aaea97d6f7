/*
 * Builds and posts high-priority notifications that reopen this app.
 * BuildNotificationToLaunchIxvanixApp wraps the app's launch intent in a pending intent and uses
 * it as a full-screen intent, and Notify posts the result under a caller-chosen id through
 * NotificationManagerCompat.
 */
using System;
using Android.App;
using Android.Content;
using AndroidX.Core.App;

namespace IxvaNix.Bypass.Mobile.Droid.Helpers
{
    public static class NotificationHelper
    {
        public static void Notify(Context context, int notificationId, Notification notification)
        {
            var notificationManager = NotificationManagerCompat.From(context);
            notificationManager.Notify(notificationId, notification);
        }

        public static Notification BuildNotificationToLaunchIxvanixApp(
            Context context,
            string contentTitle,
            string contentText,
            int pendingIntentId = 0,
            Action<Intent> addExtras = null
        ) {
            // The fixed package name is used only when PackageName is null. Extras are added
            // before the intent is wrapped, so they travel with the pending intent.
            var intent = context.PackageManager.GetLaunchIntentForPackage(context.PackageName ?? "com.ixvanix.motion");
            addExtras?.Invoke(intent);

            // UpdateCurrent replaces the extras of an existing pending intent with the same
            // request id, so distinct pendingIntentId values stop notifications from overwriting
            // each other's extras.
            var pendingIntent = PendingIntent.GetActivity(
                context,
                pendingIntentId,
                intent,
                PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable
            );

            var builder = new NotificationCompat.Builder(context, "alertsId");
            builder.SetSmallIcon(Resource.Mipmap.ic_launcher)
                .SetContentTitle(contentTitle)
                .SetContentText(contentText)
                .SetPriority((int)NotificationPriority.High)
                .SetCategory("service")
                .SetFullScreenIntent(pendingIntent, true);

            return builder.Build();
        }
    }
}
