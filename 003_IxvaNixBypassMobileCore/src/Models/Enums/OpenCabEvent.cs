namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    /// <summary>
    /// Events raised by the OpenCab integration.
    /// </summary>
    public enum OpenCabEvent
    {
        None,
        VehicleInformationChanged,
        DriverLogin,
        DriverLogout,
        IdentityInformationChanged
    }
}
