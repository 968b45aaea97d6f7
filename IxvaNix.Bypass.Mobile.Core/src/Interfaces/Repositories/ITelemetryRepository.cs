/*
 * Stores GPS locations locally, reads the oldest of them up to a given count, deletes a given set,
 * and sends GPS trace events and in-motion heartbeats.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    public interface ITelemetryRepository
    {
        Task<bool> SaveLocalGpsEvent(GpsTraceLocation traceLocation);
        Task<GpsTraceLocation[]> GetOldestGpsEvents(int maxEventCount);
        Task<int> DeleteLocalGpsEvents(IList<GpsTraceLocation> gpsTraceLocations);
        Task<bool> SendGpsEvents(GpsTraceEvent traceEvent);
        Task SendInMotionHeartbeatEvent();
    }
}
