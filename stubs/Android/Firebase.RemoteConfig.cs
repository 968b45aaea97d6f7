// Stands in for the Android platform: Firebase Remote Config. The app sets its in-app defaults;
// the values "on the server" are the ones the phone stand-in sets. FetchAndActivate makes the
// server's values the active ones; a key without an active value reads its default ("" without one).
//
// Host API: FirebaseRemoteConfig.SetServerValue(key, value) (null removes it); the app sees it
//           after its next fetch.
using System.Collections.Generic;

namespace Firebase.RemoteConfig
{
    public class FirebaseRemoteConfig : Java.Lang.Object
    {
        static readonly object Gate = new object();
        static readonly Dictionary<string, string> Server = new Dictionary<string, string>();
        readonly Dictionary<string, string> _defaults = new Dictionary<string, string>();
        readonly Dictionary<string, string> _active = new Dictionary<string, string>();

        FirebaseRemoteConfig() { }

        public static FirebaseRemoteConfig Instance { get; } = new FirebaseRemoteConfig();

        public static void SetServerValue(string key, string value)
        {
            lock (Gate)
            {
                if (value == null)
                    Server.Remove(key);
                else
                    Server[key] = value;
            }
        }

        public Android.Gms.Tasks.Task SetDefaultsAsync(IDictionary<string, Java.Lang.Object> defaults)
        {
            lock (Gate)
            {
                foreach (var pair in defaults)
                    _defaults[pair.Key] = pair.Value?.ToString();
            }
            return Android.Gms.Tasks.Task.FromResult(null);
        }

        public Android.Gms.Tasks.Task FetchAndActivate()
        {
            bool changed;
            lock (Gate)
            {
                changed = _active.Count != Server.Count;
                foreach (var pair in Server)
                    changed |= !_active.TryGetValue(pair.Key, out var value) || value != pair.Value;
                _active.Clear();
                foreach (var pair in Server)
                    _active[pair.Key] = pair.Value;
            }
            return Android.Gms.Tasks.Task.FromResult(changed);
        }

        public string GetString(string key)
        {
            lock (Gate)
                return _active.TryGetValue(key, out var value) || _defaults.TryGetValue(key, out value) ? value ?? "" : "";
        }
    }
}
