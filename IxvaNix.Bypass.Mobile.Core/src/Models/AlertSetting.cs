/*
 * Has the same shape as AlertConfig but uses a concrete Dictionary for Settings, holding an
 * account's feature, push and per-setting statuses.
 */
using System.Collections.Generic;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class AlertSetting
    {
        public int AccountNumber { get; set; }
        public AlertFeatureStatus FeatureStatus { get; set; }
        public bool AlertPushNotificationStatus { get; set; }
        public Dictionary<string, AlertSettingStatus> Settings { get; set; }
    }
}
