/*
 * Alert configuration after evaluation: flags for feature on, push on, disabled by admin and user
 * can disable, plus a derived setting for each string key.
 */
using System.Collections.Generic;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class DerivedAlertConfig
    {
        public bool FeatureEnabled { get; set; }
        public bool PushNotificationsEnabled { get; set; }
        public bool DisabledByAdmin { get; set; }
        public bool CanUserDisable { get; set; }
        public IDictionary<string, DerivedAlertSetting> DerivedAlertSettings { get; set; }
    }
}
