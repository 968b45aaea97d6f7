namespace IxvaNix.Common.Geofencing.Guards
{
    /// <summary>
    /// A class used to help add additional checks to <see cref="GeolocationTrigger"/>
    /// </summary>
    public abstract class Guard
    {
        /// <summary>
        /// Performs the guard check
        /// </summary>
        /// <param name="arg">The <see cref="TripPoint"/> that will be used in the guard check</param>
        /// <returns></returns>
        public abstract bool Check(TripPoint arg);
    }
}
