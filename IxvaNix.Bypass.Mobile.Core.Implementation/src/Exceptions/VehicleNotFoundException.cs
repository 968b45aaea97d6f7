using System;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Exceptions
{
    /// <summary>
    /// Indicates a vehicle was not found in provider system
    /// </summary>
    public class VehicleNotFoundException : Exception
    {
        public VehicleNotFoundException() : base("Vehicle Not Found") { }

        public VehicleNotFoundException(string message) : base(message) { }

        /// <summary>
        /// The provider name goes in front of the message, for example "X vehicle not found.
        /// details".
        /// </summary>
        public VehicleNotFoundException(string tsp, string message) : base($"{tsp} vehicle not found. {message}") { }
    }
}
