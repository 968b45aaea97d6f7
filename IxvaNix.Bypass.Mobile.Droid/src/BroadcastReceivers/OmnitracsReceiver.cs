/*
 * Each time the listed broadcast action arrives, sets the telematics manager's vehicle name to a
 * fixed value and then initializes it.
 */
using Android.App;
using Android.Content;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;

namespace IxvaNix.Bypass.Mobile.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { "com.omnitracs.mobile.sample.receiver.XrsCallbackReceived" })]
    public class OmnitracsReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            TelematicsIntegrationManager.Current.VehicleName = "INT-TEST";
            // The name is assigned first so it is already in place when Init runs.
            TelematicsIntegrationManager.Current.Init();
        }
    }
}
