/*
 * Describes one alert type delivered through Azure Mobile Services offline sync, with its
 * category, priority, day and night Base64 images and three display text lines.
 */
using Microsoft.WindowsAzure.MobileServices;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class AlertTypeSync : BaseOfflineSyncModel
    {
        public string Category { get; set; }

        public string CategoryDescription { get; set; }

        public Priority Priority { get; set; }

        public string Description { get; set; }

        public string ImageBase64 { get; set; }

        public string ImageNighttimeBase64 { get; set; }

        public string DisplayText1 { get; set; }

        public string DisplayText2 { get; set; }

        public string DisplayText3 { get; set; }

        /// <summary>
        /// The Version attribute marks this override as the row version the sync client compares
        /// when it checks for conflicts.
        /// </summary>
        [Version]
        public override string Version { get; set; }

    }
}
