namespace IxvaNix.Common.Geofencing.Guards
{
    /// <summary>
    /// A <see cref="Guard"/> the checks if a <see cref="TripPoint"/> is above a <see cref="MinAvgSpeed"/>
    /// </summary>
    public class SpeedGuard : Guard
    {
        /// <summary>
        /// Minimum speed value to compare
        /// </summary>
        public double MinAvgSpeed { get; set; }

        /// <param name="minAvgSpeed">Minimum speed value to compare</param>
        public SpeedGuard(double minAvgSpeed)
        {
            MinAvgSpeed = minAvgSpeed;
        }

        /// <summary>
        /// Checks if the given <see cref="TripPoint.AvgSpeed"/> is above <see cref="MinAvgSpeed"/>
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public override bool Check(TripPoint point)
        {
            // The comparison is strict, so an average speed exactly equal to the minimum fails the
            // guard.
            return point.AvgSpeed > MinAvgSpeed;
        }
    }
}
