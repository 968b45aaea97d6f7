/*
 * States the result for a vehicle at a site by plate, state and VIN, along with the pull-in reason
 * and pull-in rate.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class Decision
    {
        public string LicensePlateNumber { get; set; }
        public string LicensePlateState { get; set; }
        public string Vin { get; set; }
        public int SiteId { get; set; }
        public DecisionResult Result { get; set; }
        public string PullInReason { get; set; }
        public int PullinRate { get; set; }
    }
}
