namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    /// <summary>
    /// Which geofence point raised a notification.
    /// </summary>
    public enum NotificationSource
    {
        Alert = 0, // Alert message raised on Exit Point
        Site = 1, // Site message raised on Entry Point
        FoundByTelematicsProviderHarness = Site
    }
}
