/*
 * Starts and stops GeolocationForegroundService by sending explicit intents with the START or STOP
 * action, and tracks the requested state in a static flag. A stop is delivered as another start
 * command, which the service's OnStartCommand routes to its own teardown. Both operations do their
 * work synchronously and return already-completed tasks.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;

using AndroidX.Core.Content;

using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.UI.Services;

using Serilog;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.Droid.Services
{
    public class GeolocationHelper
    {
        public const string STOP_ACTION = "STOP";
        public const string START_ACTION = "START";

        /// <summary>
        /// Shared instance; the running flag is static, so every instance sees the same state.
        /// </summary>
        public static GeolocationHelper Current { get; } = new GeolocationHelper();

        /// <summary>
        /// This flag records what was requested here, not whether the service actually kept
        /// running.
        /// </summary>
        private static bool _isRunning = false;

        private Intent foregroundServiceIntent;

        public bool IsRunning => _isRunning;

        protected readonly string LogTag = "App";

        public GeolocationHelper()
        {
        }

        public Task Start()
        {
            return StartGeolocationForegroundService();
        }

        public Task Stop()
        {
            return StopGeolocationForegroundService();
        }

        public Task StartGeolocationForegroundService()
        {
            // A repeated start returns at once without sending another intent.
            if (_isRunning)
            {
                return Task.FromResult(true);
            }

            // The flag is set before StartService runs and is reset if that call throws, so a
            // failed start does not block later starts.
            _isRunning = true;
            Log.ForContext("ServiceStatus", "Started")
                .Information("Foreground Location Service Status Changed");

            // The service is launched with StartService, not StartForegroundService.
            foregroundServiceIntent = new Intent(Android.App.Application.Context, typeof(GeolocationForegroundService));
            foregroundServiceIntent.SetAction(START_ACTION);

            try
            {
                Android.App.Application.Context.StartService(foregroundServiceIntent);
            }
            catch
            {
                _isRunning = false;
                throw;
            }
            return Task.FromResult(0);
        }

        private Task StopGeolocationForegroundService()
        {
            try
            {
                // The Stopped status is logged before the check, so it also appears when nothing
                // was running.
                Log.ForContext("ServiceStatus", "Stopped")
                    .Information("Foreground Location Service Status Changed");

                if (!_isRunning)
                    return Task.FromResult(0);

                _isRunning = false;

                // The flag is already false before the intent is sent, and an exception from
                // StartService is only logged.
                foregroundServiceIntent = new Intent(Android.App.Application.Context, typeof(GeolocationForegroundService));
                foregroundServiceIntent.SetAction(STOP_ACTION);

                Android.App.Application.Context.StartService(foregroundServiceIntent);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error stopping foreground service");
            }

            return Task.FromResult(0);
        }
    }
}
