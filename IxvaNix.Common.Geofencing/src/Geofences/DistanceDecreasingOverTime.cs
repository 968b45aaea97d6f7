using IxvaNix.Common.Geofencing.Guards;

namespace IxvaNix.Common.Geofencing.Geofences
{
	/// <summary>
	/// A <see cref="DistanceOverTime"/> that triggers when distance is decreasing, starts at false
	/// </summary>
	public class DistanceDecreasingOverTime : DistanceOverTime
	{
		/// <summary>
		/// Defaults: 50 m minimum change, with the reference point taken from 5 to 10 s before the
		/// current one.
		/// </summary>
		public DistanceDecreasingOverTime(double latitude, double longitude, double minTravelDistance = 50, int minTravelDuration = 5000, int maxTravelDuration = 10000, params Guard[] entranceGuards) :
			base(latitude, longitude, false, minTravelDistance, minTravelDuration, maxTravelDuration, entranceGuards)
		{
		}
	}
}
