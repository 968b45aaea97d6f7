/*
 * Records the decision displayed at a site, with the device timestamp, plate, state, VIN and
 * position.
 */
using System;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class IcnEvent
    {
        public DecisionResult DisplayedDecision { get; set; }
        public DateTimeOffset EventLocalDeviceTimestamp { get; set; }
        public int SiteId { get; set; }
        public string LicensePlateNumber { get; set; }
        public string LicensePlateState { get; set; }

        public string Vin { get; set; }
        public Geolocation GeoLocation { get; set; }
    }
}
