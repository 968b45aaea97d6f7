/*
 * Provider error states; None, zero, means no error, and each alias compares equal to the name
 * whose value it takes.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    public enum ProviderErrorStatusEnum
    {
        None = 0,
        Empty = None,
        NotInstalled = 1,
        AppNotInstalled = NotInstalled,
        NotLoggedIn = 2,
        UnableToAccessVehicleDataApi = NotLoggedIn,
        VinNotEnrolled = 3,
        VinNotFound = VinNotEnrolled
    }
}
