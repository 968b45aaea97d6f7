/*
 * OpenCab event kinds; MainIgnitionOn shares the value 1 with VehicleInformationChanged, so the
 * two compare equal.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    public enum OpenCabEvent
    {
        None = 0,
        VehicleInformationChanged = 1,
        MainIgnitionOn = VehicleInformationChanged,
        DriverLogin = 2,
        DriverLogout = 3,
        IdentityInformationChanged = 4
    }
}
