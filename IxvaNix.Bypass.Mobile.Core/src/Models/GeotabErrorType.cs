/*
 * Names three failure kinds: an invalid VIN, an invalid session ID, or an unregistered vehicle.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public enum GeotabErrorType
    {
        InvalidVin,
        InvalidSessionId,
        UnregisteredVehicle
    }
}
