/*
 * Receives location fixes from the Android location manager, turns each one into a TripPoint and
 * forwards it to the shared geolocation update service. Provider enable, disable and status
 * changes are only logged. The service is looked up once, in the constructor, through the
 * Xamarin.Forms dependency service, so it has to be registered before a listener is created.
 */
using Android.Locations;
using Android.OS;
using Android.Runtime;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using Serilog;
using Xamarin.Forms;
using Availability = Android.Locations.Availability;

namespace IxvaNix.Bypass.Mobile.Droid.Helpers
{
    public class LocationListener : Java.Lang.Object, ILocationListener
    {
        #region Private Properties

        private IGeolocationUpdateService _locationUpdatedService;

        #endregion

        public LocationListener() : base()
        {
            _locationUpdatedService = DependencyService.Get<IGeolocationUpdateService>();
        }

        public void OnLocationChanged(Location location)
        {
            var tripPoint = new TripPoint()
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Bearing = location.Bearing,
                Accuracy = location.Accuracy,
                Speed = location.Speed,
            };
            // If the fix time cannot be converted, the error is logged and the point is still
            // forwarded with LocationTimestamp left unset.
            try
            {
                tripPoint.LocationTimestamp = System.DateTimeOffset.FromUnixTimeMilliseconds(location.Time);
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Could Not Convert MS to DateTimeOffset");
            }

            _locationUpdatedService.OnGeolocationUpdated(tripPoint);
        }
        
        public void OnProviderDisabled(string provider)
        {
            Log.ForContext("ProviderStatus", "Disabled")
                .Information("GPS Provider Status Changed");
        }

        public void OnProviderEnabled(string provider)
        {
            Log.ForContext("ProviderStatus", "Enabled")
                .Information("GPS Provider Status Changed");
        }

        /// <summary>
        /// Only the status value is logged; the provider name and the extras bundle are ignored.
        /// </summary>
        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
            Log.ForContext("ProviderStatus", status.ToString())
                .Information("GPS Provider Status Changed");
        }
    }
}
