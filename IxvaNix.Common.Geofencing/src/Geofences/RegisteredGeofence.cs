/*
 * Holds one registered geofence: its id, the detection algorithm that decides matches, a one-time
 * flag, and two events raised for match and no-longer-match. Callers fire these events through
 * TriggerIsMatch and TriggerIsNoLongerMatch, which package the current id and the triggering
 * point.
 */
using IxvaNix.Common.Geofencing.Geofences;
using System.Collections.Generic;

namespace IxvaNix.Common.Geofencing.Geofences
{
    public class RegisteredGeofence
    {
        public string Id { get; set; }
        public IDetectionAlgorithm GeolocationTrigger { get; }
        public bool IsOneTimeTrigger { get; }
        public Dictionary<string, string> Metadata { get; }
        /// <summary>
        /// Null callbacks are skipped, so a fence may have no exit handler.
        /// </summary>
        public RegisteredGeofence(string id, IDetectionAlgorithm geolocationTrigger, bool isOneTimeTrigger, GeofenceTriggerCallback onIsMatch, GeofenceTriggerCallback onIsNoLongerMatch)
        {
            Id = id;
            GeolocationTrigger = geolocationTrigger;
            IsOneTimeTrigger = isOneTimeTrigger;
            if (onIsMatch != null)
            {
                OnIsMatch += onIsMatch;
            }
            if (onIsNoLongerMatch != null)
            {
                OnIsNoLongerMatch += onIsNoLongerMatch;
            }
        }

        public RegisteredGeofence()
        {
            Metadata = new Dictionary<string, string>();
        }

        public event GeofenceTriggerCallback OnIsMatch;
        public event GeofenceTriggerCallback OnIsNoLongerMatch;

        /// <summary>
        /// With no subscribers, ?.Invoke does nothing. The args are built at call time, so they
        /// carry the Id as it is then, since Id is settable.
        /// </summary>
        public void TriggerIsMatch(object source, TripPoint point)
        {
            OnIsMatch?.Invoke(source, CreateEventArgs(point));
        }

        public void TriggerIsNoLongerMatch(object source, TripPoint point)
        {
            OnIsNoLongerMatch?.Invoke(source, CreateEventArgs(point));
        }

        private TriggerEventArgs CreateEventArgs(TripPoint point)
        {
            return new TriggerEventArgs()
            {
                Id = Id,
                TriggeredBy = point
            };
        }

    }
}
