// Stands in for the Android platform: AndroidX.Core (NotificationCompat.Builder,
// NotificationManagerCompat, ContextCompat, ActivityCompat). Permissions are those the phone stand-in
// lists as granted (Android.Host.Phone.GrantedPermissions).
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Host;

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public const int PriorityHigh = 1;
        public const int PriorityMax = 2;

        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context) { }
            public Builder(Context context, string channelId) { _notification.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            /// <summary>
            /// The high-priority flag is ignored in this stub; Android uses it to decide whether
            /// the full-screen intent is shown.
            /// </summary>
            public Builder SetFullScreenIntent(PendingIntent intent, bool highPriority) { _notification.FullScreenIntent = intent; return this; }
            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetLargeIcon(Bitmap icon) { _notification.LargeIcon = icon; return this; }
            public Builder SetColor(int argb) { _notification.Color = argb; return this; }
            public Builder SetPriority(int priority) { _notification.Priority = priority; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            public Builder SetOngoing(bool ongoing) { _notification.Ongoing = ongoing; return this; }
            public Builder SetDefaults(int defaults) { _notification.Defaults = defaults; return this; }
            public Builder SetCategory(string category) { _notification.Category = category; return this; }
            public Builder SetVibrate(long[] pattern) { _notification.Vibrate = pattern; return this; }
            /// <summary>
            /// Only the colour is kept in this stub; the on and off times that Android uses to
            /// blink the light are dropped.
            /// </summary>
            public Builder SetLights(int argb, int onMs, int offMs) { _notification.LightColor = argb; return this; }
            public Builder SetStyle(Style style) { _notification.BigText = (style as BigTextStyle)?.Text; return this; }

            /// <summary>Each Build gives a new notification with what was set so far.</summary>
            public Notification Build() => _notification.Copy();
        }

        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            internal string Text { get; private set; }
            public BigTextStyle BigText(string text) { Text = text; return this; }
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        NotificationManagerCompat() { }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void Notify(int id, Notification notification) => Phone.Notify(id, notification);
        public void Cancel(int id) => Phone.CancelNotification(id);
    }

    public static class ActivityCompat
    {
        /// <summary>No permission request was turned down on this phone, so no rationale is due.</summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>App resources are not loaded here, so every app colour is the one accent colour.</summary>
        public static int GetColor(Context context, int id) => unchecked((int)0xFF1E88E5);

        public static Permission CheckSelfPermission(Context context, string permission) =>
            Phone.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}
