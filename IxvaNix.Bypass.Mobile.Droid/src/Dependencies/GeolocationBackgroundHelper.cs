/*
 * Exposes starting and stopping the Android geolocation service to shared code through the
 * dependency service. Both calls return the task from the shared GeolocationHelper instance, so
 * completion and errors come from that instance.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Droid.Services;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(IxvaNix.Bypass.Mobile.Droid.Dependencies.GeolocationBackgroundHelper))]
namespace IxvaNix.Bypass.Mobile.Droid.Dependencies
{
    public class GeolocationBackgroundHelper : IGeolocationBackgroundHelper
    {
        public Task Start()
        {
            return GeolocationHelper.Current.Start();
        }

        public Task Stop()
        {
            return GeolocationHelper.Current.Stop();
        }
    }
}
