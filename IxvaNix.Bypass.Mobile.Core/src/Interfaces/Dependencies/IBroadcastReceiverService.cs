/*
 * Lets platform code obtain the local notification manager it should use.
 */
namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    public interface IBroadcastReceiverService
    {
        ILocalNotificationManager GetLocalNotificationManager();
    }
}
