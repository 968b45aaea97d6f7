namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    /// <summary>
    /// The fixed Android notification id of each kind of local notification, so a newer one of a
    /// kind replaces the older. 0, 1, 100 and 1000 are left to the other notifications of the app.
    /// </summary>
    public enum EnotificationId
    {
        WeighId = 2,
        BypassId = 3,
        PullinId = 4,
        FollowRoadSignsId = 5,
        FollowTransponderId = 6,
        AlertsId = 7,
        GenericId = 8
    }
}
