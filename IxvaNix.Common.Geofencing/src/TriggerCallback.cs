/*
 * Handler signature for geofence events: the source and trigger args.
 */
using IxvaNix.Common.Geofencing.Geofences;

namespace IxvaNix.Common.Geofencing
{
    public delegate void GeofenceTriggerCallback(object source, TriggerEventArgs e);
}
