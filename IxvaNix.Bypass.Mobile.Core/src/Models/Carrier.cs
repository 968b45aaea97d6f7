/*
 * Describes a carrier with its numeric id, its name and the collection of its vehicles.
 */
using System.Collections.Generic;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class Carrier
    {
        public int CarrierId { get; set; }
        public string CarrierName { get; set; }
        public ICollection<Vehicle> Vehicles { get; set; }
    }
}
