/*
 * Stores an alert's day and night images as Base64 text, keyed by Id, both as a SQLite row and as
 * JSON with lowercase-first property names.
 */
using System;
using System.Text.Json.Serialization;
using SQLite;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class AlertImage
    {
        [PrimaryKey]
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Declares the column length as Int32.MaxValue so long Base64 text fits the column
        /// definition.
        /// </summary>
        [MaxLength(Int32.MaxValue)]
        [JsonPropertyName("imageBase64")]
        public string ImageBase64 { get; set; }

        [MaxLength(Int32.MaxValue)]
        [JsonPropertyName("imageNightTimeBase64")]
        public string ImageNightTimeBase64 { get; set; }

        [JsonPropertyName("updatedAt")]
        public DateTime UpdatedAt { get; set; }
    }
}
