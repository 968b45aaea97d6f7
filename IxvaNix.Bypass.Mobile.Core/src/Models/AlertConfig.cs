/*
 * Holds an account's alert configuration: the feature status, whether push notifications are on,
 * and a status for each setting key.
 */
using System.Collections.Generic;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class AlertConfig
    {
        public int AccountNumber { get; set; }
        public AlertFeatureStatus FeatureStatus { get; set; }
        public bool AlertPushNotificationStatus { get; set; }
        public IDictionary<string, AlertSettingStatus> Settings { get; set; }
    }
}
