using IxvaNix.Bypass.Mobile.Core.Interfaces;
using System.Collections.Generic;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    /// <summary>
    /// Implements IAlert. Two alerts with the same Id but a different Classification, category or
    /// Name get different LookupId values.
    /// </summary>
    public class Alert : IAlert
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// LookupId is built on first read and cached. Set Id, Classification, AlertTypeCategory
        /// and Name before reading it, because later changes are not reflected.
        /// </summary>
        private string _lookupId;

        public string AlertTypeCategory { get; set; }

        public double SiteDistance { get; set; }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string State { get; set; }
        public double Radius { get; set; }

        public DirectionOfTravel DirectionOfTravel { get; set; }
        public string DetectionAlgorithm { get; set; }
        public string EncodedPolyline { get; set; }

        /// <summary>
        /// Priority
        /// </summary>
        public Priority Priority { get; set; }

        /// <summary>
        /// Final list of metadata to be used as a WHERE clause in the standardized alert JSON to be sent to yard server
        /// </summary>
        public IDictionary<string, string> DynamicMetadata { get; set; }

        /// <summary>
        /// Contains Final evaluated decision for the alert. Can either be SOFT or HARD.
        /// </summary>
        public AlertClassification Classification { get; set; }

        /// <summary>
        /// Unique id that can be used for the client to unique identify an alert. 
        /// </summary>
        public string LookupId => _lookupId ?? (_lookupId = $"{Id}_{Classification}_{AlertTypeCategory}_{Name}");
    }
}
