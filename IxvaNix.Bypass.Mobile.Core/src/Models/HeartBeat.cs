/*
 * A periodic device status report: local and server timestamps, the vehicle's plate and state,
 * position, user, OS version, hardware and runtime platform.
 */
using System;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class HeartBeat
    {
        public DateTimeOffset EventLocalDeviceTimestamp { get; set; }
        public DateTimeOffset ServerReceiveTimestamp { get; set; }
        public string LicensePlateNumber { get; set; }
        public string LicensePlateState { get; set; }
        public Geolocation Geolocation { get; set; }
        public string UserName { get; set; }
        public string OsVersion { get; set; }
        public string Hardware { get; set; }
        public string RuntimePlatform { get; set; }
        /// <summary>
        /// Nullable, so a heartbeat can omit the last latency.
        /// </summary>
        public int? LastLatency { get; set; }
    }
}
