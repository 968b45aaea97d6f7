/*
 * Shared base for broadcast receivers: it starts MainActivity with a VIN, a provider and copied
 * extras, and resolves container services only while the Xamarin.Forms application exists. Its own
 * OnReceive does nothing, so subclasses override it.
 */
using Android.Content;
using Android.OS;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Droid.Extensions;
using Xamarin.Forms;
using Log = Serilog.Log;

namespace IxvaNix.Bypass.Mobile.Droid.BroadcastReceivers
{
    public class BaseBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// True once the Forms Application has been created; receivers can fire while the process
        /// has no UI, so container lookups depend on this.
        /// </summary>
        protected bool IsAppRunning => Application.Current != null;

        public override async void OnReceive(Context context, Intent intent)
        {
        }

        protected void LaunchMainActivity(Context context, string? vin = null, TelematicsProvider telematicsProvider = TelematicsProvider.None, Bundle? extras = null)
        {
            Intent startUpIntent = new Intent(context, typeof(MainActivity));
            startUpIntent.AddFlags(ActivityFlags.NewTask);//required to start the app in the foreground from Broadcast Receiver
            if (extras != null)
                startUpIntent.PutExtras(extras);
            
            startUpIntent.PutVin(vin);
            startUpIntent.PutIntegrationPartner(telematicsProvider);
            // SetFlags replaces the flags added above, which is why NewTask appears again here
            // alongside SingleTop and ClearTop.
            startUpIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop | ActivityFlags.NewTask);
            Log.Debug("Launching MainActivity with Intent.extras: " + startUpIntent.ExtrasToString());
            context.StartActivity(startUpIntent);
        }
        
        /// <summary>
        /// Resolve a service from IoC if Xamarin.Forms.Application is running 
        /// </summary>
        protected T GetRuntimeDependency<T>() where T : class
        {
            // Returns null when the app is not running, so callers must check the result for null.
            if (!IsAppRunning)
                return null;
            return FreshIOC.Container.Resolve<T>();
        }
    }
}
