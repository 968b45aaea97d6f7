// Stands in for Xamarin.Essentials Geolocation: the phone's location is the last point the phone
// stand-in was given (Android.Host.Phone.LastLocation, set by Phone.GiveLocation; null before the first).
using System.Threading.Tasks;
using Android.Host;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync()
        {
            var last = Phone.LastLocation;
            return Task.FromResult(last == null ? null : new Location(last.Latitude, last.Longitude));
        }
    }
}
