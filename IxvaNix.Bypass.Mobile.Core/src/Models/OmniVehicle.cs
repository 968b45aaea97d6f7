/*
 * A vehicle record with id, VIN, plate and state, mapped to lowercase JSON names through
 * Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class OmniVehicle
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "vin")]
        public string Vin { get; set; }
        [JsonProperty(PropertyName = "plate")]
        public string Plate { get; set; }
        [JsonProperty(PropertyName = "state")]
        public string State { get; set; }
    }
}
