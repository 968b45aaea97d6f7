/*
 * Carries the vehicle, TSP and device ids together with the PKCE code verifier.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class OmnitracsPkceInit
    {
        public string VehicleId { get; set; }
        public string TspId { get; set; }
        public string CodeVerifier { get; set; }
        public string DeviceId { get; set; }
    }
}
