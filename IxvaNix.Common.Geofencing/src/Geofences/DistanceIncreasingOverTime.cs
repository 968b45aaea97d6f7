using IxvaNix.Common.Geofencing.Guards;

namespace IxvaNix.Common.Geofencing.Geofences
{
	/// <summary>
	/// A <see cref="DistanceOverTime"/> that triggers when distance is increasing, starts at false
	/// </summary>
	public class DistanceIncreasingOverTime : DistanceOverTime
	{
		/// <summary>
		/// The same defaults as the decreasing variant, with the direction flipped.
		/// </summary>
		public DistanceIncreasingOverTime(double latitude, double longitude, double minTravelDistance = 50, int minTravelDuration = 5000, int maxTravelDuration = 10000, params Guard[] entranceGuards) :
			base(latitude, longitude, true, minTravelDistance, minTravelDuration, maxTravelDuration, entranceGuards)
		{
		}
	}
}
