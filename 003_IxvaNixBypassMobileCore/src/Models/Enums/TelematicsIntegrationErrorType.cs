namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    /// <summary>
    /// Errors that lead to the telematics integration error page.
    /// </summary>
    public enum TelematicsIntegrationErrorType
    {
        Default,
        InvalidVin,
        NoVinFound,
        VinNotRegistered,
        DeviceUnregistered,
        AuthenticationError,
        AuthenticationFail,
        NoConnection,
        VehicleMismatch
    }
}
