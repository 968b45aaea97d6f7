using System;
using System.Collections.Generic;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    /// <summary>
    /// Ids here are strings, unlike the int ids from ILocalNotificationManager.
    /// </summary>
    public interface INotificationScheduler
    {
        /// <summary>
        /// Finds a notification by its notificationId.
        /// </summary>
        /// <param name="notificationId">The notification identifier to search for.</param>
        /// <returns>A notificaion model, or null.</returns>
        Notification Find(string notificationId);

        /// <summary>
        /// Cancels a scheduled notification.
        /// </summary>
        /// <param name="notificationId">The notification identifier to search for.</param>
        /// <returns>Nothing.</returns>
        void Cancel(string notificationId);

        /// <summary>
        /// Creates a notification.
        /// </summary>
        /// <param name="title">The notification title.</param>
        /// <param name="message">The notification body message.</param>
        /// <param name="useNetworkIcon">Use the custom notification icon. This
        /// is used exclusivly for background or middleware notifications. </param>
        /// <returns>The notification identifier.</returns>
        string Create(string title, string message, bool useNetworkIcon = false);

        /// <summary>
        /// Creates a notification.
        /// </summary>
        /// <param name="title">The notification title.</param>
        /// <param name="message">The notification body message.</param>
        /// <param name="extraInfo">Passed to the payload.</param>
        /// <returns>The notification identifier.</returns>
        string Create(string title, string message,
            Dictionary<string, string> extraInfo);

        /// <summary>
        /// Creates a notification to fire at a future date/time.
        /// </summary>
        /// <param name="title">The notification title.</param>
        /// <param name="message">The notification body message.</param>
        /// <param name="scheduleDate">When the notification should fire.</param>
        /// <returns>The notification identifier.</returns>
        string Create(string title, string message, DateTime scheduleDate);

        /// <summary>
        /// Creates a notification to fire at a future date/time.
        /// </summary>
        /// <param name="title">The notification title.</param>
        /// <param name="message">The notification body message.</param>
        /// <param name="extraInfo">Passed to the payload.</param>
        /// <param name="scheduleDate">When the notification should fire.</param>
        /// <param name="useNetworkIcon">Use the custom notification icon. This
        /// is used exclusivly for background or middleware notifications. </param>
        /// <returns>The notification identifier.</returns>
        string Create(string title, string message,
            DateTime scheduleDate, Dictionary<string, string> extraInfo, bool useNetworkIcon = false);
    }
}
