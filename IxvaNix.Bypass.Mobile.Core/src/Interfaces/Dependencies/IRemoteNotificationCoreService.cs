/*
 * Push notification contract: exposes the device token, subscribes to tags or drops all
 * subscriptions, and hands each received notification to a delegate registered through
 * RegisterOnNotificationDelegate.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    public delegate void CrossPlatformNotificationDelegate(CrossPlatformNotification notification);

    public interface IRemoteNotificationCoreService
    {
        string DeviceToken { get; }

        void UnsubscribeAll();

        Task Subscribe(string tag);

        void RegisterOnNotificationDelegate(CrossPlatformNotificationDelegate handler);
    }
}
