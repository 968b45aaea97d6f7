/*
 * Bundles what a vehicle reported at one site, identified by SiteId, plate, state and VIN. It
 * holds a geolocation record for each of five points (advance, site exit, WIM, compliance and ICN)
 * and the in-cab notification event.
 */
using System;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class BypassEvent
    {
        public int SiteId { get; set; }
        public String LicensePlateNumber { get; set; }
        public String LicensePlateState { get; set; }
        public String Vin { get; set; }
        public DateTime ReliableMessageTimestamp { get; set; }

        public GeolocationVehicle AdvanceGeolocation { get; set; }
        public GeolocationVehicle SiteExitGeolocation { get; set; }
        public GeolocationVehicle WimGeolocation { get; set; }
        public GeolocationVehicle ComplianceGeolocation { get; set; }
        public GeolocationVehicle IcnGeolocation { get; set; }
        public IcnEvent InCabNotification { get; set; }
    }
}
