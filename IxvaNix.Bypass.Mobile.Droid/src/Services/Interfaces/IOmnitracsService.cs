/*
 * Omnitracs access: reads the vehicle name and subscribes to vehicle events, reporting success as
 * a bool.
 */
using Com.Xata.Ignition.Communicator;

namespace IxvaNix.Bypass.Mobile.Droid.Services.Interfaces
{
    public interface IOmnitracsService
    {
        string GetVehicleName();
        bool SubscribeToVehicleEvent();
    }
}
