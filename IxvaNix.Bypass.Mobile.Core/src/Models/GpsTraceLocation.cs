/*
 * One GPS point, stored as a SQLite row and sent as JSON under lowercase-first names.
 */
using System.Text.Json.Serialization;
using SQLite;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class GpsTraceLocation
    {
        /// <summary>
        /// An auto-incremented local key that is left out of JSON, so only the point's data is
        /// sent.
        /// </summary>
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int Id { get; set; }

        [JsonPropertyName("latitude")]
        public double Latitude { get; set; }

        [JsonPropertyName("longitude")]
        public double Longitude { get; set; }

        [JsonPropertyName("timestamp")]
        public long Timestamp { get; set; }

        [JsonPropertyName("timezone")]
        public double Timezone { get; set; }

        /// <summary>
        /// Speed, direction and accuracy are nullable, so a point can omit any of them.
        /// </summary>
        [JsonPropertyName("speed")]
        public double? Speed { get; set; }

        [JsonPropertyName("direction")]
        public double? Direction { get; set; }

        [JsonPropertyName("locationAccuracy")]
        public double? LocationAccuracy { get; set; }

        /// <summary>
        /// Kept for SQLite only, because JSON ignores it.
        /// </summary>
        [JsonIgnore]
        public long DeviceId { get; set; }
    }
}
