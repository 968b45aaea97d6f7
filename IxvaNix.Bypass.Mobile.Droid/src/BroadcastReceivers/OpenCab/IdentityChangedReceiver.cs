/*
 * Receives driver login and logout broadcasts and only records them: it writes a verbose log line
 * and hands the intent to the application's intent logger, taking no other action.
 */
using Android.App;
using Android.Content;
using Android.Util;

namespace IxvaNix.Bypass.Mobile.Droid.BroadcastReceivers.OpenCab
{
    [BroadcastReceiver(Name = "com.ixvanix.motion.IdentityChangedReceiver", Exported = true, Enabled = true)]
    [IntentFilter(new[] { "com.opencabstandard.ACTION_DRIVER_LOGOUT", "org.opencabstandard.ACTION_DRIVER_LOGIN" })]
    public class IdentityChangedReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Log.Verbose("com.ixvanix.motion", "IdentityChangedReceiver.OnReceive");
            MainApplication.Instance.LogIntent(intent, nameof(IdentityChangedReceiver), null);
        }
    }
}
