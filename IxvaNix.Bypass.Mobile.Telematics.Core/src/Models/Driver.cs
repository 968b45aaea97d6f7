/*
 * Mutable driver record of four string properties, returned by
 * ITelematicsDriverService.GetLoggedInDriver.
 */
namespace IxvaNix.Bypass.Mobile.Telematics.Core.Models
{
    public class Driver
    {
        public string Username { get; set; }
        public string FullUsername { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
    }
}
