/*
 * Maps many differently named error codes onto nine error kinds (0 to 8) by giving aliases the
 * same number, so any alias compares equal to its base member.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    /// <summary>
    /// Errors that lead to the telematics integration error page.
    /// </summary>
    public enum TelematicsIntegrationErrorType
    {
        /// <summary>
        /// Zero is what an unset value reads as, so Unknown and General land here too.
        /// </summary>
        Default = 0,
        Unknown = Default,
        General = Default,
        InvalidVin = 1,
        INVALID_VIN = InvalidVin,
        NoVinFound = 2,
        VIN = NoVinFound,
        TelematicsVin = NoVinFound,
        VehicleIdentificationNumberNotFound = NoVinFound,
        VinNotRegistered = 3,
        VEHICLE_PROFILE = VinNotRegistered,
        /// <summary>
        /// VinNotFound shares 3 with VinNotRegistered, not 2 with NoVinFound.
        /// </summary>
        VinNotFound = VinNotRegistered,
        VehicleIdentificationNumberInvalid = VinNotRegistered,
        DeviceUnregistered = 4,
        AdminSetupNotComplete = DeviceUnregistered,
        /// <summary>
        /// AuthenticationError (5) and AuthenticationFail (6) stay distinct, with the OKTA names
        /// split across both.
        /// </summary>
        AuthenticationError = 5,
        OverrideError = AuthenticationError,
        OKTAAuthenticationError = AuthenticationError,
        AuthenticationFail = 6,
        AuthFailed = AuthenticationFail,
        AssignmentError = AuthenticationFail,
        OKTAAuthenticationFailed = AuthenticationFail,
        LOGIN = AuthenticationFail,
        NoConnection = 7,
        ConnectionNotDetected = NoConnection,
        NoNetwork = NoConnection,
        NetworkError = NoConnection,
        VehicleMismatch = 8
    }
}
