using Android.Locations;
using Android.Gms.Location;
using System.Linq;
using Serilog;
using Xamarin.Forms;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Routing;
using FreshMvvm;

namespace IxvaNix.Bypass.Mobile.Droid.Helpers
{
    public class FusedLocationProviderCallback : LocationCallback
    {
        /// <summary>
        /// Single shared instance, so the driving-mode flag and subscriptions are not duplicated.
        /// </summary>
        public static FusedLocationProviderCallback Instance { get; } = new FusedLocationProviderCallback();
        private ITSPIntegrationService _tspIntegrationService;
        /// <summary>
        /// 10 mph = 16093.44 m / 3600 s ≈ 4.4704 m/s, matching Location.Speed units.
        /// </summary>
        private const float _metersPerSecondEqualTo10MPH = 4.4704f;
        private bool _drivingMode = true; //default true so that we don't automatically start driving mode before trip start

        public FusedLocationProviderCallback() : base()
        {
            //subscribe to DrivingModePage closed event from message center
            MessagingCenter.Subscribe<IDrivingModeRouter>(this, "DRIVING_MODE_PAGE_CLOSED",
                (sender) =>
                {
                    //set _drivingMode to false so that driving mode may be prompted when traveling 10+ mph
                    _drivingMode = false;
                });
            //subscribe to DrivingModePage opened event from message center
            MessagingCenter.Subscribe<IDrivingModeRouter>(this, "DRIVING_MODE_PAGE_OPENED", 
                (sender) =>
                {
                    //set _drivingMode to true so that driving mode won't be prompted when traveling 10+ mph
                    _drivingMode = true;
                });
        }

        public override void OnLocationResult(LocationResult result)
        {
            // Only the first location in a batch is used. First() throws if the list is empty.
            Location loc = result.Locations.First();

            if (loc != null)
            {
                OnLocationUpdated(loc);
            }
        }

        private void OnLocationUpdated(Location location)
        {
            var tripPoint = new TripPoint()
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Speed = location.Speed,
                Bearing = location.Bearing,
                Accuracy = location.Accuracy,
            };
            try
            {
                tripPoint.LocationTimestamp = System.DateTimeOffset.FromUnixTimeMilliseconds(location.Time);
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Could Not Convert MS to DateTimeOffset");
            }
            //prompt user with Driving Mode Page if not already in Driving Mode
            StartDrivingModeBasedOnSpeed(tripPoint);

			// No listener registered means the point is dropped without error.
			Xamarin.Forms.DependencyService.Get<IGeolocationUpdateService>()?.OnGeolocationUpdated(tripPoint);
        }

        /// <summary>
        /// Prompts driving mode at most once until the page-closed message clears the flag again.
        /// Below 10 mph, or with no live activity, it does nothing.
        /// </summary>
        private void StartDrivingModeBasedOnSpeed(TripPoint tripPoint)
        {
            try
            {
                if (tripPoint == null) return; //check for null tripPoint
                if (_drivingMode) return; //exit if driving mode already prompted
                if (Xamarin.Essentials.Platform.CurrentActivity == null ||
                    Xamarin.Essentials.Platform.CurrentActivity.IsFinishing) return; //exit if AppState is not valid
                //exit if speed < 10 mph
                if (tripPoint.Speed < _metersPerSecondEqualTo10MPH) return;

                //lazy load _tspIntegrationService to prevent DI exception if Fused CallBack is used prematurely
                _tspIntegrationService = _tspIntegrationService ?? FreshIOC.Container.Resolve<ITSPIntegrationService>();
                if (_tspIntegrationService == null) return;
                //start Driving Mode if traveling 10+ MPH
                Log.Verbose("Auto Starting Drive Mode Based On Speed");
                _tspIntegrationService.NavigateToDrivingMode();
                // The flag is set only after navigation succeeds. If navigation throws, the next
                // fast fix tries again.
                _drivingMode = true; //set _drivingMode = true
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Could Not Auto Start Drive Mode Based On Speed");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }
    }
}
