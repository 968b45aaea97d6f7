using System;
using Android.App;
using Firebase.Iid;
using Firebase.Messaging;

namespace IxvaNix.Bypass.Mobile.Droid.Services
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class CustomFirebaseInstanceIdService : FirebaseMessagingService
    {
        const string TAG = nameof(CustomFirebaseInstanceIdService);
        public static event EventHandler<EventArgs> TokenRefreshed;

        // Subscribers get only a signal, not the token. The static event keeps handlers alive
        // until they unsubscribe.
        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            TokenRefreshed?.Invoke(this, new EventArgs());
        }
    }
}
