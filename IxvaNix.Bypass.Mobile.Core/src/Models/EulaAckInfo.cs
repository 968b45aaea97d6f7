/*
 * Captures who acknowledged the license agreement, and from which app version, IP address and
 * provider.
 */
using System;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class EulaAckInfo
    {
        /// <summary>
        /// Construction stamps the current UTC time as a culture-formatted string and marks the
        /// agreement acknowledged. Both setters are private, so these values stay fixed after that.
        /// </summary>
        public EulaAckInfo()
        {
            TimeStamp = DateTime.UtcNow.ToString();
            IsAcknowledged = true;
        }

        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string EmailAddress { get; set; } = "";
        public string Vin { get; set; } = "";
        public string AppVersion { get; set; }
        public string TimeStamp { get; private set; }
        public bool IsAcknowledged { get; private set; }
        public string IpAddress { get; set; }
        public string TspProvider { get; set; }
    }
}
