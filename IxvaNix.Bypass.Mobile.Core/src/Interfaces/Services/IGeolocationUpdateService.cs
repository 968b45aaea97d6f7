/*
 * Pairs two events, location updated and GPS chip not found, with methods named for reporting each
 * occurrence to subscribers.
 */
using System;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IGeolocationUpdateService
    {
        event EventHandler<LocationUpdateEventArgs> LocationUpdated;
        event EventHandler GpsChipNotFound;

        void OnGeolocationUpdated(TripPoint point);
        void OnGpsChipNotFound();
    }

}
