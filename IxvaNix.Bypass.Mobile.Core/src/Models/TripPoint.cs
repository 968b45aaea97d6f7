using System;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
	public class TripPoint
	{

		public DateTime Timestamp { get; set; }
		/// <summary>
		/// Set separately from Timestamp; this one keeps its UTC offset.
		/// </summary>
		public DateTimeOffset LocationTimestamp { get; set; }
		public double Speed { get; set; }
		public double Bearing { get; set; }
		public double Longitude { get; set; }
		public double Latitude { get; set; }
		public double Accuracy { get; set; }
	}
}
