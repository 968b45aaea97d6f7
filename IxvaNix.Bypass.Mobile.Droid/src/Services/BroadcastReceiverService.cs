/*
 * Supplies the local notification manager. When a Xamarin.Forms application exists, the instance
 * registered in the container is used; otherwise a new LocalNotificationManager is created, so
 * callers get one even without a running Forms application.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Droid.Dependencies;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.Droid.Services
{
    public class BroadcastReceiverService : IBroadcastReceiverService
    {
        public BroadcastReceiverService()
        {
        }
        
        public ILocalNotificationManager GetLocalNotificationManager()
        {
            if (Application.Current != null)
            {
                return FreshMvvm.FreshIOC.Container.Resolve<ILocalNotificationManager>();
            }
            else
            {
                return new LocalNotificationManager();
            }
        }
    }
}
