namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    /// <summary>
    /// Permissions the app may request, independent of platform.
    /// </summary>
    public enum PPPermissions
    {
        Location,
        Camera,
        Storage,
        DrawOver,
        Notifications
    }
}
