namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    /// <summary>
    /// Which geofence point raised a notification.
    /// </summary>
    public enum NotificationSource
    {
        Alert, // Alert message raised on Exit Point
        Site // Site message raised on Entry Point
    }
}
