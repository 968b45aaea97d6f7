/*
 * Records one alert occurrence for a vehicle identified by plate, state and VIN. The entry and
 * exit times and directions are nullable, so either side of the event can be absent.
 */
using System;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class AlertEvent
    {
        public DateTime ReliableMessageTimestamp { get; set; }

        public String AlertId { get; set; }
        public String Plate { get; set; }
        public String State { get; set; }
        public String Vin { get; set; }

        public DateTimeOffset? EntryTimestamp { get; set; }
        public Geolocation EntryLocation { get; set; }
        public DirectionOfTravel? EntryDirectionOfTravel { get; set; }

        public DateTimeOffset? ExitTimestamp { get; set; }
        public Geolocation ExitLocation { get; set; }
        public DirectionOfTravel? ExitDirectionOfTravel { get; set; }

        /// <summary>
        /// Carries the Alert definition this event refers to.
        /// </summary>
        public Alert AlertLocation { get; set; }
    }
}
