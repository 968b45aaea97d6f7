/*
 * Mutable carrier record with string Id and Name, returned by
 * ITelematicsCompanyService.GetCarrier.
 */
namespace IxvaNix.Bypass.Mobile.Telematics.Core.Models
{
    public class Carrier
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
