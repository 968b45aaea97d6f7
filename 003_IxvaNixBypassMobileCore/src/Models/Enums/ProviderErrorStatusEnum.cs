namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    /// <summary>
    /// Why a telematics provider could not be used.
    /// </summary>
    public enum ProviderErrorStatusEnum
    {
        None,
        NotInstalled,
        NotLoggedIn,
        VinNotEnrolled
    }
}
