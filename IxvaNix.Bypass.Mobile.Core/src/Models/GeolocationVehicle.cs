/*
 * Describes one geolocation event for a vehicle at a site: event type, device and cancellation
 * timestamps, NTP timing, plate, state, VIN, position and a WIM timeout.
 */
using System;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class GeolocationVehicle
    {
        public GeolocationEventType EventType { get; set; }
        public DateTimeOffset EventLocalDeviceTimestamp { get; set; }
        public DateTimeOffset EventLocalDeviceCancellationTimestamp { get; set; }
        public NtpTimestamp NtpTimestamp { get; set; }
        public String LicensePlateNumber { get; set; }
        public String LicensePlateState { get; set; }
        public String Vin { get; set; }
        public Geolocation Geolocation { get; set; }
        public int SiteId { get; set; }
        public int WIMTimeout { get; set; }
        /// <summary>
        /// Read-only and always returns 2 from CurrentVersion, so every instance reports that
        /// version.
        /// </summary>
        public int Version { get { return CurrentVersion; } }

        private int CurrentVersion => 2;
    }
}
