using System;
using Android.App;
using Firebase.Iid;
using Firebase.Messaging;

namespace IxvaNix.Bypass.Mobile.Droid.Services
{
    /// <summary>
    /// The intent filter on the messaging event is what lets Firebase deliver tokens and messages
    /// to this service.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class CustomFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = nameof(CustomFirebaseMessagingService);
        public static event EventHandler<EventArgs> TokenRefreshed;
        public static event EventHandler<FirebaseMessageEventArgs> RemoteMessageReceived;

        // Subscribers get only a signal, not the token. The static event keeps handlers alive
        // until they unsubscribe.
        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            TokenRefreshed?.Invoke(this, new EventArgs());
        }

        // With no subscriber the message is dropped, since nothing queues it. Handlers run on
        // whatever thread calls this, which need not be the UI thread.
        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);
            RemoteMessageReceived?.Invoke(this, new FirebaseMessageEventArgs { Message = message });
        }
    }

    public class FirebaseMessageEventArgs : EventArgs
    {
        public RemoteMessage Message { get; set; }
    }
}
