using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Droid.Dependencies.SaturdayMP.XPlugins.Notifications.Droid;
using Notification = IxvaNix.Bypass.Mobile.Core.Models.Notification;

[assembly: Xamarin.Forms.Dependency(typeof(IxvaNix.Bypass.Mobile.Droid.Dependencies.NotificationScheduler))]
namespace IxvaNix.Bypass.Mobile.Droid.Dependencies
{
    /// <summary>
    /// Sends each notification to NotificationAlarmHandler as a broadcast (title, message, icon and
    /// the extra info as extras), at once or at its scheduled time. Notifications are kept by id
    /// until cancelled; a cancelled one that has not fired yet is not sent.
    /// </summary>
    public class NotificationScheduler : INotificationScheduler
    {
        /// <summary>
        /// Entries leave only through Cancel. A notification that has fired stays findable, and the
        /// map grows with every Create.
        /// </summary>
        private readonly ConcurrentDictionary<string, (Notification Notification, CancellationTokenSource Cancellation)> _notifications
            = new ConcurrentDictionary<string, (Notification, CancellationTokenSource)>();

        public Notification Find(string notificationId)
        {
            return _notifications.TryGetValue(notificationId, out var entry) ? entry.Notification : null;
        }

        public void Cancel(string notificationId)
        {
            // Cancelling after the broadcast has gone out only drops the entry. It does not hide a
            // notification that is already shown.
            if (_notifications.TryRemove(notificationId, out var entry))
                entry.Cancellation.Cancel();
        }

        public string Create(string title, string message, bool useNetworkIcon = false)
        {
            // Scheduled for now, so it is sent at once with no extra info.
            return Create(title, message, DateTime.Now, new Dictionary<string, string>(), useNetworkIcon);
        }

        public string Create(string title, string message, Dictionary<string, string> extraInfo)
        {
            return Create(title, message, DateTime.Now, extraInfo);
        }

        public string Create(string title, string message, DateTime scheduleDate)
        {
            return Create(title, message, scheduleDate, new Dictionary<string, string>());
        }

        /// <summary>
        /// Each call gets a fresh GUID id. A null extraInfo becomes an empty map.
        /// </summary>
        public string Create(string title, string message, DateTime scheduleDate, Dictionary<string, string> extraInfo, bool useNetworkIcon = false)
        {
            var notification = new Notification
            {
                Id = Guid.NewGuid().ToString(),
                Title = title,
                Message = message,
                ExtraInfo = extraInfo ?? new Dictionary<string, string>()
            };

            var context = Android.App.Application.Context;
            var intent = new Intent(context, typeof(NotificationAlarmHandler));
            intent.PutExtra("title", title);
            intent.PutExtra("message", message);
            if (useNetworkIcon)
                intent.PutExtra("icon", Resource.Drawable.ic_stat_logo);
            // Extras go in after title, message and icon. An extra keyed "title", "message" or
            // "icon" therefore overwrites those values.
            foreach (var extra in notification.ExtraInfo)
                intent.PutExtra(extra.Key, extra.Value);

            var cancellation = new CancellationTokenSource();
            // The entry is stored before anything is scheduled, so Cancel can find it as soon as
            // the id is returned.
            _notifications[notification.Id] = (notification, cancellation);

            // Both times are local. A schedule date that is now or already past sends the
            // broadcast at once.
            var delay = scheduleDate - DateTime.Now;
            if (delay <= TimeSpan.Zero)
                context.SendBroadcast(intent);
            else
                Task.Delay(delay, cancellation.Token).ContinueWith(_ => context.SendBroadcast(intent), TaskContinuationOptions.OnlyOnRanToCompletion);

            return notification.Id;
        }
    }
}
