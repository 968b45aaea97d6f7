/*
 * Connects Firebase push messaging to an Azure notification hub and passes incoming messages to a
 * delegate that shared code registers. Initialize attaches the static handlers to the Firebase
 * service's events. A token refresh rebuilds the hub and re-registers the remembered tags, and
 * Subscribe adds one tag at a time by registering the whole set again. All state is static, so
 * every instance shares the hub, token, tags and delegate, and constructing an instance empties
 * the shared tag list.
 */
using Android.App;
using Android.Content;
using Android.Gms.Extensions;
using Android.OS;
using Android.Util;
using Firebase.Messaging;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Droid.Services;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Droid.Generic;

[assembly: Xamarin.Forms.Dependency(typeof(IxvaNix.Bypass.Mobile.Droid.Dependencies.RemoteNotificationsCoreService))]
namespace IxvaNix.Bypass.Mobile.Droid.Dependencies
{
    public class RemoteNotificationsCoreService : IRemoteNotificationService, IRemoteNotificationCoreService
    {
        const string TAG = "RemoteNotificationsCoreService";
        private static CrossPlatformNotificationDelegate _notificationDelegate;
        private static WindowsAzure.Messaging.NotificationHub _hub;
        private static List<string> _registeredTags;
        private static string _deviceToken;
        /// <summary>
        /// The Firebase token used for hub registration. It is fetched lazily when empty and
        /// replaced on every token refresh.
        /// </summary>
        private static string _pnsToken;

        public  RemoteNotificationsCoreService()
        {
            _registeredTags = new List<string>();
        }

        internal static void Initialize(Intent intent)
        {
            CustomFirebaseMessagingService.TokenRefreshed += OnTokenRefreshed;
            CustomFirebaseMessagingService.RemoteMessageReceived += OnRemoteMessageReceived;
            // The token is deleted after the handlers are attached, so any token event that
            // follows is already handled.
            FirebaseMessaging.Instance.DeleteToken();
        }

        /// <summary>
        /// Computed once from DeviceIdHelper and cached in the static field for all later reads.
        /// </summary>
        public string DeviceToken => _deviceToken ?? (_deviceToken = DeviceIdHelper.GetUniqueDeviceIdentifier());

        public void RegisterOnNotificationDelegate(CrossPlatformNotificationDelegate handler)
        {
            _notificationDelegate = handler;
        }

        public async Task Subscribe(string tag)
        {
            await Task.Run(() => RegisterTagWithHub(tag));
        }

        async public void UnsubscribeAll()
        {
            // The local tag list is cleared first, so later subscriptions start from an empty set
            // even if unregistering fails.
            _registeredTags.Clear();
            try
            {
                if (string.IsNullOrEmpty(_pnsToken))
                {
                    var token = await FirebaseMessaging.Instance.GetToken();
                    _pnsToken = token.ToString();
                }
                await Task.Run(() =>
                {
                    _hub?.UnregisterAll(_pnsToken);
                });
            }
            catch
            {
                // Any failure, including a token with no hub registration, is logged at info level
                // and not rethrown.
                Log.Info("Notification hub", "Hub does not exist for the given token. Handling gracefully.");
            }
        }

        async public static void OnTokenRefreshed(object sender, System.EventArgs args)
        {
            // The old hub is unregistered and disposed before a new one is built for the new
            // token.
            if (_hub != null)
            {
                _hub.Unregister();
                _hub.Dispose();
                _hub = null;
            }

            // The hub needs an Android context, which arrives as the event sender. Without one, no
            // hub exists until the next Subscribe creates it.
            if (!(sender is Context context))
            {
                Log.Error(TAG, "Token refresh sender was not a valid Android context");
                return;
            }

            _hub = new WindowsAzure.Messaging.NotificationHub(
                "Motion",
                "Endpoint=sb://notifications.example/;SharedAccessKeyName=YOUR_KEY_NAME;SharedAccessKey=YOUR_ACCESS_KEY",
                context
            );

            var token = await FirebaseMessaging.Instance.GetToken();
            _pnsToken = token.ToString();

            // Restores the tag subscriptions that were made before the refresh, with the new token.
            if (_registeredTags != null && _registeredTags.Any())
                RegisterTagsWithHub(_registeredTags.ToArray());
        }

        static void OnRemoteMessageReceived(object sender, FirebaseMessageEventArgs e)
        {
            if (_notificationDelegate != null)
            {
                if (e?.Message?.Data != null)
                {
                    if (e.Message.Data.ContainsKey("message"))
                    {
                        var message = e.Message.Data;

                        var crossPlatformNotification = new CrossPlatformNotification
                        {
                            Message = message["message"]
                        };
                        // Tag and Extra are optional and are set only when their keys are present.
                        // Messages without a "message" key are dropped.
                        if (message.ContainsKey("motiontag"))
                            crossPlatformNotification.Tag = message["motiontag"];
                        if (message.ContainsKey("motionextra"))
                            crossPlatformNotification.Extra = message["motionextra"];

                        _notificationDelegate.Invoke(crossPlatformNotification);
                    }
                }
            }
        }

        static bool RegisterTagsWithHub(params string[] tags)
        {
            // Returns false when there is no hub or when the registration call returns null.
            var registration = _hub?.Register(_pnsToken, tags);
            return registration != null;
        }

        async static Task RegisterTagWithHub(string tag)
        {
            if (_hub == null)
                _hub = new WindowsAzure.Messaging.NotificationHub("Motion", "Endpoint=sb://notifications.example/;SharedAccessKeyName=YOUR_KEY_NAME;SharedAccessKey=YOUR_ACCESS_KEY", Application.Context);

            if (string.IsNullOrEmpty(_pnsToken))
            {
                var token = await FirebaseMessaging.Instance.GetToken();
                _pnsToken = token.ToString();
            }

            // Each registration carries the full tag set. With "a" registered, subscribing "b"
            // registers ["a", "b"] and adds "b" to the list only if that succeeds. Subscribing "a"
            // again does nothing.
            if (!_registeredTags.Contains(tag))
            {
                if (_hub != null && _pnsToken != null)
                {
                    List<string> tags = new List<string>();
                    tags.AddRange(_registeredTags);
                    tags.Add(tag);

                    var registered = RegisterTagsWithHub(tags.ToArray());

                    if (registered)
                        _registeredTags.Add(tag);
                }
            }
        }
    }
}
