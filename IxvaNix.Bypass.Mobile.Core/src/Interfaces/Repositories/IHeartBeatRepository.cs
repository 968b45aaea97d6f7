using IxvaNix.Bypass.Mobile.Core.Models;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    /// <summary>
    /// Sends heartbeats for a moving vehicle.
    /// </summary>
    public interface IHeartBeatRepository
    {
        /// <summary>
        /// Posts a heartbeat to the canva service
        /// </summary>
        /// <param name="heartBeat"></param>
        Task<HeartBeat> PostHeartBeatVehicle(HeartBeat heartBeat);
    }
}
