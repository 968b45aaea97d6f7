/*
 * Holds a trip's running state: its points, the first point, the two latest significant points,
 * and the average speed and bearing.
 */
using System.Collections.Generic;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class CurrentTrip
    {
        /// <summary>
        /// Starts TripPoints empty so callers can add points without a null check.
        /// </summary>
        public CurrentTrip()
        {
            TripPoints = new List<TripPoint>();
        }

        public List<TripPoint> TripPoints { get; set; }
        public TripPoint FirstPoint { get; set; }
        public TripPoint SignificantCurrentPoint { get; set; }
        public TripPoint SignificantPreviousPoint { get; set; }
        public double AverageSpeed { get; set; }
        public double AverageBearing { get; set; }
     }
}
