/*
 * Groups a batch of GPS points for one device number with a posted time, shaped for JSON.
 */
using System;
using System.Text.Json.Serialization;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class GpsTraceEvent
    {
        [JsonPropertyName("postedTime")]
        public long PostedTime { get; set; }

        [JsonPropertyName("deviceNumber")]
        public string DeviceNumber { get; set; }

        /// <summary>
        /// Defaults to an empty array, so the collection is not null unless it is set to null.
        /// </summary>
        [JsonPropertyName("gpsLocations")]
        public GpsTraceLocation[] GpsLocations { get; set; } = Array.Empty<GpsTraceLocation>();
    }
}
