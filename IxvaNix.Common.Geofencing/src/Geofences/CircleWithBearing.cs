using IxvaNix.Common.Geofencing.Guards;
namespace IxvaNix.Common.Geofencing.Geofences
{
	/// <summary>
	/// A <see cref="CombineAnd"/> detection algorithm, with one trigger being a <see cref="Circle"/> and the other a <see cref="BearingTrigger"/>
	/// </summary>
	public class CircleWithBearing : CombineAnd
	{
		public GeolocationTrigger Circle => Trigger1;

		/// <summary>
		/// Guards apply only to the combined entry check; the inner triggers get none.
		/// </summary>
		public CircleWithBearing(double latitude, double longitude, double bearing, double radius, double maxBearing, params Guard[] guards)
			: base(
				  new Circle(radius, latitude, longitude),
				  new BearingTrigger(latitude, longitude, bearing, maxBearing),
				  onlyExitCheck: 1,
				  guards: guards)
		{

		}

		/// <summary>
		/// Exit depends only on leaving the circle. Turning away does not end the match.
		/// </summary>
		protected override bool OnIsStillMatch(TripPoint curTripPoint)
		{
			return Circle.IsStillMatch(curTripPoint);
		}
	}
}
