/*
 * A plain pair of latitude and longitude doubles.
 */
using System;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class Geolocation
    {
        public Double Longitude { get; set; }
        public Double Latitude { get; set; }
    }
}
