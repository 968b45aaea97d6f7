/*
 * Relays location events: each call to OnGeolocationUpdated or OnGpsChipNotFound raises the
 * matching event to the attached subscribers, and does nothing when there are none.
 * GeolocatorService subscribes to LocationUpdated.
 */
namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    using System;
    using IxvaNix.Bypass.Mobile.Core.Helpers;
    using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
    using IxvaNix.Bypass.Mobile.Core.Models;

    public class GeolocationUpdateService : IGeolocationUpdateService
    {
        public event EventHandler<LocationUpdateEventArgs> LocationUpdated;

        public event EventHandler GpsChipNotFound;

        public void OnGeolocationUpdated(TripPoint point)
        {
            LocationUpdateEventArgs args = new LocationUpdateEventArgs
            {
                Point = point
            };
            LocationUpdated?.Invoke(this, args);
        }

        public void OnGpsChipNotFound()
        {
            GpsChipNotFound?.Invoke(this, new EventArgs());
        }
    }
}
