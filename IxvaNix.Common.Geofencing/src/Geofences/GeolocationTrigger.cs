using IxvaNix.Common.Gis;
using System;
using System.Collections.Generic;
using IxvaNix.Common.Geofencing.Guards;

namespace IxvaNix.Common.Geofencing.Geofences
{
    using Gis = IxvaNix.Common.Gis.Calculations;

    /// <summary>
    /// The basic class for geofencing detection algorithms. Includes guards to check with and location parameters.
    /// </summary>
    public abstract class GeolocationTrigger : IDetectionAlgorithm
    {
        /// <summary>
        /// A full position for bearing and distance math. Its timestamp is set at construction and
        /// the unknown fields are -1.
        /// </summary>
        protected GisPosition _target;

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public IList<Guard> Guards { get; private set; }

        /// <summary>
        /// Used only by IsWithinRange. The manager's 65 km registration cutoff is separate.
        /// </summary>
        public double MaxDistance { get; set; } = 15000;

        /// <param name="latitude">Latitude of detection algorithm</param>
        /// <param name="longitude">Longitude of detection algorithm</param>
        /// <param name="guards">Additional checks that must also pass before the trigger will be triggered</param>
        public GeolocationTrigger(double latitude, double longitude, params Guard[] guards)
        {
            _target = new GisPosition(DateTimeOffset.Now, latitude, longitude, -1, -1, -1, -1, -1);
            Latitude = latitude;
            Longitude = longitude;
            // A null guard array, as Polyline passes, becomes an empty list.
            Guards = guards != null ? new List<Guard>(guards) : new List<Guard>();
        }

        /// <summary>
        /// Checks is current TripPoint passes any <see cref="Guards">Guards</see>. 
        /// If it passes, then calls <see cref="OnIsMatch(TripPoint)"/>, which is used by the child class to 
        /// determine if the match.
        /// </summary>
        public bool IsMatch(TripPoint curTripPoint)
        {
            // Guards run in order and stop at the first failure, so OnIsMatch runs only when every
            // guard passes.
            foreach (var guard in Guards ?? new List<Guard>())
            {
                if (!guard.Check(curTripPoint))
                {
                    return false;
                }
            }
            return OnIsMatch(curTripPoint);
        }

        /// <summary>
        /// Checks if device is within range of the detection algorithm
        /// </summary>
        /// <param name="curTripPoint"></param>
        /// <returns></returns>
        public virtual bool IsWithinRange(TripPoint curTripPoint)
        {
            return Gis.Derived.GetDistance(curTripPoint.ToGisPosition(), _target) < MaxDistance;
        }

        /// <summary>
        /// Checks if device is still within range of detection algorithm. 
        /// Unlike  <see cref="IsMatch(TripPoint)"/>, this check exclude the <see cref="Guards"/>,
        /// only checking the device's current location against the detection algorithm. <see cref="OnIsStillMatch(TripPoint)"/> 
        /// is used by the child class to determine if the match.
        /// </summary>
        public bool IsStillMatch(TripPoint curTripPoint)
        {
            return OnIsStillMatch(curTripPoint);
        }

        /// <summary>
        /// Creates a <see cref="GisPosition"> object from the detection algorithm's latitude and longitude and returns.
        /// </summary>
        public GisPosition ToGisPosition()
        {
            // Built from the public properties, which can be changed after construction, while
            // _target keeps the original coordinates.
            return new GisPosition(Latitude, Longitude);
        }

        /// <summary>
        /// Child classes override this method to determine if the device has NOW entered the GeoFence of the detection algorithm.
        /// </summary>
        protected abstract bool OnIsMatch(TripPoint curTripPoint);

        /// <summary>
        /// Child classes override this method to determine if the device is CURRENTLY within the GeoFence of the detection algorithm.
        /// </summary>
        protected abstract bool OnIsStillMatch(TripPoint curTripPoint);
    }
}
