/*
 * Starts and stops a trip, exposes the current trip, and offers an event for significant point
 * updates.
 */
using IxvaNix.Bypass.Mobile.Core.Models;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IGeolocatorService
    {
		CurrentTrip CurrentTrip { get; }

        Task StartTripAsync();
		Task StopTripAsync();

		event SignificantPointDelegate SignificantPointUpdated;
    }
}
