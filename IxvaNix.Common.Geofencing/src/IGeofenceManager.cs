/*
 * Contract for a component that holds registered geofences and runs each trip point through them.
 * It supports registration with or without an explicit id, removal by id or of all fences,
 * listing, and a one-off check of a single trigger against a point.
 */
using IxvaNix.Common.Geofencing;
using IxvaNix.Common.Geofencing.Geofences;
using System.Collections.Generic;

namespace IxvaNix.Common.Geofencing
{
    public interface IGeofenceManager
    {
        double TriggerCheckDistance { get; set; }
        double TripTimeThreshold { get; set; }

        void ProcessGeofences(TripPoint curTripPoint);

        string RegisterGeofence(string id, IDetectionAlgorithm fence, bool isOneTimeTrigger, GeofenceTriggerCallback entered, GeofenceTriggerCallback exited = null);
        string RegisterGeofence(IDetectionAlgorithm fence, bool isOneTimeTrigger, GeofenceTriggerCallback entered, GeofenceTriggerCallback exited = null);
        void UnregisterAllGeofences();
        void UnregisterGeofence(string id);
        List<RegisteredGeofence> GetRegisteredGeofences();
        bool RunOneTimeCheck(TripPoint curTripPoint, IDetectionAlgorithm trigger);
    }
}
