using IxvaNix.Bypass.Mobile.Core.Models.Enums;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    /// <summary>
    /// Global app settings kept as name/value rows; each property name is the stored name.
    /// </summary>
    public class AppSettings
    {
        public bool IsOmniInstalled { get; set; }

        public TelematicsProvider TelematicsProvider { get; set; }
    }
}
