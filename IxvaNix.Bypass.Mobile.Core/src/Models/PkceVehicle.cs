/*
 * Holds a vehicle's id, VIN, plate and state, with no JSON name attributes.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class PkceVehicle
    {
        public string Id { get; set; }
        public string Vin { get; set; }
        public string Plate { get; set; }
        public string State { get; set; }
    }
}
