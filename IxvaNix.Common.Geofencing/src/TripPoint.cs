using IxvaNix.Common.Gis;
using System;

namespace IxvaNix.Common.Geofencing
{
	/// <summary>
	/// A collection of data points needed by <see cref="GeolocationTrigger"/> to trigger a Geofence
	/// </summary>
	public class TripPoint
	{
		/// <summary>
		/// Timestamp of the data points
		/// </summary>
		public DateTime Timestamp { get; set; }

		/// <summary>
		/// Speed in meters per second 
		/// </summary>
		public double Speed { get; set; }

		/// <summary>
		/// Average speed in meters per second, calculated by tracking the distance from start to finish over time
		/// </summary>
		public double AvgSpeed { get; set; }

		/// <summary>
		/// Direction in degrees
		/// </summary>
		public double Bearing { get; set; }

		/// <summary>
		/// Longitude in degrees
		/// </summary>
		public double Longitude { get; set; }

		/// <summary>
		/// Latitude in degrees
		/// </summary>
		public double Latitude { get; set; }

		/// <summary>
		/// Creates a new <see cref="GisPosition"/> object.
		/// </summary>
		public GisPosition ToGisPosition()
		{
			// Altitude and accuracy are unknown and given as -1; the heading is the trip point's
			// bearing.
			return new GisPosition(
				timestamp: Timestamp,
				latitude: Latitude,
				longitude: Longitude,
				altitude: -1,
				accuracy: -1,
				altitudeAccuracy: -1,
				heading: Bearing,
				speed: Speed
			);
		}
	}
}
