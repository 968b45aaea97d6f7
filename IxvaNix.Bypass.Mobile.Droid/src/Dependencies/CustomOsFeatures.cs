/*
 * Registers the Android implementation of the custom OS features service with the Xamarin.Forms
 * dependency service.
 */
using System;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;

[assembly: Xamarin.Forms.Dependency(typeof(IxvaNix.Bypass.Mobile.Droid.Dependencies.CustomOsFeatures))]
namespace IxvaNix.Bypass.Mobile.Droid.Dependencies
{
    public class CustomOsFeatures : ICustomOsFeatures
    {
        public Task BringAppToForeground()
        {
            // This throws directly instead of returning a faulted task, so callers see the
            // exception at the call itself.
            throw new NotSupportedException();
        }
    }
}
