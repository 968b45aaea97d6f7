namespace IxvaNix.Bypass.Mobile.Core
{
    /// <summary>
    /// Global app settings looked up by name; ToString() gives the name they are stored under.
    /// </summary>
    public enum AppSettingName
    {
        LastLoginUsername,
        TelematicsProvider
    }
}
