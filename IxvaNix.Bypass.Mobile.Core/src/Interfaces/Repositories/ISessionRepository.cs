using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    /// <summary>
    /// Controls which device holds the session for a vehicle or a user.
    /// </summary>
    public interface ISessionRepository
    {
        /// <summary>
        /// Gets the session vehicle.
        /// </summary>
        /// <param name="plate">Plate.</param>
        /// <param name="state">State.</param>
        Task<string> GetSessionVehicle(string plate, string state);

        /// <summary>
        /// Claims the session vehicle.
        /// </summary>
        /// <param name="plate">Plate.</param>
        /// <param name="state">State.</param>
        /// <param name="deviceId">Device identifier.</param>
        Task<string> ClaimSessionVehicle(string plate, string state, string deviceId);

        /// <summary>
        /// Releases the session vehicle.
        /// </summary>
        /// <param name="plate">Plate.</param>
        /// <param name="state">State.</param>
        /// <param name="deviceId">Device identifier.</param>
        Task<string> ReleaseSessionVehicle(string plate, string state, string deviceId);

        /// <summary>
        /// Gets the session user.
        /// </summary>
        Task<string> GetSessionUser();

        /// <summary>
        /// Claims the session user.
        /// </summary>
        /// <param name="deviceId">Device identifier.</param>
        Task<string> ClaimSessionUser(string deviceId);

        /// <summary>
        /// Releases the session user.
        /// </summary>
        /// <param name="deviceId">Device identifier.</param>
        Task<string> ReleaseSessionUser(string deviceId);
    }
}
