using System;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    /// <summary>
    /// Each Create call returns a numeric id, and Cancel and
    /// UpdateApproachingWeighstationNotification take that id.
    /// </summary>
    public interface ILocalNotificationManager
    {
        /// <summary>
        /// Initializes the ILocalNotificationManager implementation.
        /// </summary>
        void Init();

        /// <summary>
        /// Cancels an existing notification using its notification Id.
        /// </summary>
        /// <param name="notificationId">Notification identifier.</param>
        void Cancel(int notificationId);

        /// <summary>
        /// Cancels all notifications for the app.
        /// </summary>
        void CancelAll();

        /// <summary>
        /// Creates an alert notification.
        /// </summary>
        /// <returns>The notification identifier.</returns>
        /// <param name="title">Notification title.</param>
        /// <param name="message">Notification message body.</param>
        /// <param name="imageSource">Notification message image URL.</param>
        Task<int> CreateAlertNotification(string title, string message, string imageSource);

        /// <summary>
        /// Creates a bypass notification.
        /// </summary>
        /// <returns>The notification identifier.</returns>
        /// <param name="title">Notification title.</param>
        /// <param name="message">Notification message body.</param>
        Task<int> CreateBypassNotification(string title, string message);

        /// <summary>
        /// Creates a pull-in notification.
        /// </summary>
        /// <returns>The notification identifier.</returns>
        /// <param name="title">Notification title.</param>
        /// <param name="message">Notification message body.</param>
        Task<int> CreatePullInNotification(string title, string message);
        /// <summary>
        /// Creates a follow signs notification.
        /// </summary>
        /// <returns>The notification identifier.</returns>
        /// <param name="title">Notification title.</param>
        /// <param name="message">Notification message body.</param>
        Task<int> CreateFollowSignsNotification(string title, string message);
        
        /// <summary>
        /// Creates a follow transponder notification.
        /// </summary>
        /// <returns>The notification identifier.</returns>
        /// <param name="title">Notification title.</param>
        /// <param name="message">Notification message body.</param>
        Task<int> CreateFollowTransponderNotification(string title, string message);
        /// <summary>
        /// Creates an approaching weigh station notification.
        /// </summary>
        /// <returns>The notification identifier.</returns>
        /// <param name="title">Notification title.</param>
        /// <param name="message">Notification message body.</param>
        Task<int> CreateApproachingWeighStationNotification(string title, string message);

        /// <summary>
        /// Creates a notification.
        /// </summary>
        /// <returns>The notification identifier.</returns>
        /// <param name="title">Notification title.</param>
        /// <param name="message">Notification message body.</param>
        Task<int> CreateNotification(string title, string message);

        /// <summary>
        /// Creates a scheduled notification.
        /// </summary>
        /// <returns>The notification identifier.</returns>
        /// <param name="title">Notification title.</param>
        /// <param name="message">Notification message body.</param>
        /// <param name="scheduleDate">Notification schedule date.</param>
        Task<int> CreateNotification(string title, string message, DateTime scheduleDate);

        /// <summary>
        /// Updates an alert notification.
        /// </summary>
        /// <param name="notificationId">Notification identifier.</param>
        /// <param name="title">Notification title.</param>
        /// <param name="message">Notification message body.</param>
        void UpdateAlertNotification(string notificationId, string title, string message);

        /// <summary>
        /// Updates a local notification.
        /// </summary>
        /// <param name="notificationId">Notification identifier.</param>
        /// <param name="title">Notification title.</param>
        /// <param name="message">Notification message body.</param>
        void UpdateLocalNotification(string notificationId, string title, string message);

        /// <summary>
        /// Updates the Notification for Approaching Weighstation Notification.
        /// </summary>
        /// <param name="title">Notification title.</param>
        /// <param name="message">Notification message body.</param>
        /// <param name="notifId">Notification identifier.</param>
        void UpdateApproachingWeighstationNotification(string title, string message, int notifId);
    }
}
