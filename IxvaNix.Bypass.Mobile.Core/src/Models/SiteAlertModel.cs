/*
 * Display state for a site alert: status type, current weigh station status, description,
 * instruction and reason texts, site name, miles remaining and an id.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class SiteAlertModel
    {
        public StatusType StatusType { get; set; }
        public WeighStationStatus CurrentWeighStationStatus { get; set; }
        public string CurrentDescription { get; set; }
        public string CurrentInstruction { get; set; }
        public string CurrentReason { get; set; }
        public string SiteName { get; set; }
        public string MilesRemaining { get; set; }
        public string Id { get; set; }
    }
}
