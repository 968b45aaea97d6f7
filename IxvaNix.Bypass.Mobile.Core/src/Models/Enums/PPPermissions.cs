/*
 * Permissions the app can ask for; each alias shares a value, leaving five distinct permissions
 * numbered zero to four.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    public enum PPPermissions
    {
        Location = 0,
        GPSLocationTypes = Location,
        Camera = 1,
        CameraRestricted = Camera,
        Storage = 2,
        DrawOver = 3,
        DrawOverApps = DrawOver,
        SystemAlertWindow = DrawOver,
        Notifications = 4,
        Notification = Notifications
    }
}
