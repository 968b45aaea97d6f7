/*
 * Gives one category's derived state: its admin setting and whether it is enabled.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class DerivedAlertSetting
    {
        public string Category { get; set; }
        public bool AdminSetting { get; set; }
        public bool Enabled { get; set; }
    }
}
