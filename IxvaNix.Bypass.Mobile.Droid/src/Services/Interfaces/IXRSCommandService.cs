/*
 * XRS command contract: registers, returning a string, and subscribes to vehicle events.
 */
using Android.Content;

namespace IxvaNix.Bypass.Mobile.Droid.Services.Interfaces
{
    public interface IXRSCommandService
    {
        string Register();
        bool SubscribeToVehicleEvent();
    }
}
