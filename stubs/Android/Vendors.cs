// Stands in for the Android platform: the vendor SDKs the Droid head calls - Azure Notification Hubs
// (registrations kept on the phone, no Azure behind them), UXCam (session state kept, nothing
// recorded), AndroidHUD (the busy indicator's state) and the SVG renderer plugin.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace WindowsAzure.Messaging
{
    public class Registration : Java.Lang.Object
    {
        internal Registration(string pnsHandle, IEnumerable<string> tags)
        {
            PNSHandle = pnsHandle;
            Tags = tags.ToList();
        }

        public string PNSHandle { get; }
        public IList<string> Tags { get; }
    }

    /// <summary>The legacy hub client: one registration per push token, with its tags.</summary>
    public class NotificationHub : Java.Lang.Object
    {
        /// <summary>
        /// Static and keyed only by push token, so every hub in this stub shares one set of
        /// registrations, whatever its path or connection string.
        /// </summary>
        static readonly Dictionary<string, Registration> Registrations = new Dictionary<string, Registration>();

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            Path = notificationHubPath;
            ConnectionString = connectionString;
        }

        public string Path { get; }
        public string ConnectionString { get; }
        string _lastHandle;

        public Registration Register(string pnsHandle, params string[] tags)
        {
            if (string.IsNullOrEmpty(pnsHandle))
                throw new Java.Lang.IllegalArgumentException("pnsHandle");
            lock (Registrations)
                return Registrations[pnsHandle] = new Registration(_lastHandle = pnsHandle, tags);
        }

        public void Unregister()
        {
            lock (Registrations)
                if (_lastHandle != null)
                    Registrations.Remove(_lastHandle);
        }

        public void UnregisterAll(string pnsHandle)
        {
            lock (Registrations)
                Registrations.Remove(pnsHandle ?? "");
        }
    }
}

namespace WindowsAzure.Messaging.NotificationHubs
{
    public static class NotificationHub
    {
        public static string HubName { get; private set; }
        public static bool IsStarted { get; private set; }

        /// <summary>
        /// The connection string is ignored in this stub; nothing connects to a hub.
        /// </summary>
        public static void Start(Android.App.Application application, string hubName, string connectionString)
        {
            HubName = hubName;
            IsStarted = true;
        }
    }
}

namespace Com.UXCam
{
    public static class UXCam
    {
        public static bool OptedOut { get; private set; }
        public static bool CrashHandlingDisabled { get; private set; }
        public static string AppKey { get; private set; }
        public static bool IsRecording { get; private set; }
        public static string UserIdentity { get; private set; }
        public static Dictionary<string, string> UserProperties { get; } = new Dictionary<string, string>();

        public static void OptInOverall() => OptedOut = false;

        public static void OptOutOverall()
        {
            OptedOut = true;
            IsRecording = false;
        }

        public static void DisableCrashHandling(bool disable) => CrashHandlingDisabled = disable;

        public static void StartWithKey(string appKey)
        {
            AppKey = appKey;
            IsRecording = !OptedOut;
        }

        public static void StopSessionAndUploadData() => IsRecording = false;
        public static void SetUserIdentity(string userIdentity) => UserIdentity = userIdentity;
        public static void SetUserProperty(string key, string value) => UserProperties[key] = value;
    }
}

namespace AndroidHUD
{
    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        public bool IsShowing { get; private set; }
        public string Status { get; private set; }

        public void Show(Context context, string status = null)
        {
            IsShowing = true;
            Status = status;
        }

        public void Dismiss(Context context = null)
        {
            IsShowing = false;
            Status = null;
        }
    }
}

namespace SVG.Forms.Plugin.Droid
{
    /// <summary>Nothing is rendered here, so there is nothing to set up.</summary>
    public class SvgImageRenderer
    {
        public static void Init() { }
    }
}
