using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Gms.Extensions;
using Firebase.RemoteConfig;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Models;
using Newtonsoft.Json;
using Serilog;
using Timer = IxvaNix.Bypass.Mobile.Core.Generic.Timer;

[assembly: Xamarin.Forms.Dependency(typeof(IxvaNix.Bypass.Mobile.Droid.Dependencies.RemoteConfigurationService))]
namespace IxvaNix.Bypass.Mobile.Droid.Dependencies
{
    /// <summary>
    /// Feature settings from Firebase Remote Config. A value is JSON text (a bool, or an object such
    /// as UxCamSettings); until the first fetch, or for a key the server does not have, the in-app
    /// default below is read.
    /// </summary>
    public class RemoteConfigurationService : IRemoteConfigurationService
    {
        private static readonly int RefreshInterval = (int)TimeSpan.FromHours(1).TotalMilliseconds;

        private static readonly IDictionary<string, Java.Lang.Object> Defaults = new Dictionary<string, Java.Lang.Object>
        {
            { "MaxTollsFeature", false },
            { "UxCamFeature", JsonConvert.SerializeObject(new UxCamSettings()) }
        };

        private Timer _refreshTimer;

        public async Task Initialize()
        {
            await FirebaseRemoteConfig.Instance.SetDefaultsAsync(Defaults);
            await Refresh();
        }

        public async Task Refresh()
        {
            try
            {
                await FirebaseRemoteConfig.Instance.FetchAndActivate();
            }
            catch (Exception ex)
            {
                // The values fetched before (or the defaults) stay in use.
                Log.Warning(ex, "Remote configuration fetch failed");
            }
        }

        public Task StartRefreshService()
        {
            if (_refreshTimer == null || _refreshTimer.IsCancellationRequested)
                _refreshTimer = new Timer(state => Refresh(), null, RefreshInterval, RefreshInterval);
            return Task.CompletedTask;
        }

        public Task StopRefreshService()
        {
            _refreshTimer?.Cancel();
            _refreshTimer = null;
            return Task.CompletedTask;
        }

        public Task<T> GetAsync<T>(string key)
        {
            var value = FirebaseRemoteConfig.Instance.GetString(key);
            if (typeof(T) == typeof(string))
                return Task.FromResult((T)(object)value);

            return Task.FromResult(string.IsNullOrEmpty(value) ? default : JsonConvert.DeserializeObject<T>(value));
        }
    }
}
