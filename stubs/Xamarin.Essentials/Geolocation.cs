// Stands in for Xamarin.Essentials Geolocation: the phone's location is the last point the phone
// stand-in was given (null before the first).
//
// Host API: Geolocation.SetLocation(new Location(latitude, longitude)).
using System.Threading.Tasks;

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
        static volatile Location _location;

        public static void SetLocation(Location location) => _location = location;

        public static Task<Location> GetLocationAsync() => Task.FromResult(_location);
    }
}
