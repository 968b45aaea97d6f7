using IxvaNix.Bypass.Mobile.Core.Models;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    /// <summary>
    /// Fetches alerts and caches them on the device.
    /// </summary>
    public interface IAlertService
    {
        /// <summary>
        /// Fetches proximity alerts based on current swift GPS location.
        /// </summary>
        /// <param name="fetchRadius">The radius, in miles, of alerts to return. Alert data will be more interesting if fetch radius is long poll.</param>
        /// <returns>The task results.</returns>
        Task FetchProximityAlerts(int fetchRadius, CurrentTrip currentTrip, int classification = default);

        /// <summary>
        /// Gets all alert items in the application's alert cache.
        /// </summary>
        /// <returns>Alert proximity collection.</returns>
        Alert[] Get();

        /// <summary>
        /// Gets a single alert from cache.
        /// </summary>
        /// <returns>An Alert object.</returns>
        /// <param name="id">Alert identifier.</param>
        Alert Get(string id);

        /// <summary>
        /// Gets the alert image base64 string.
        /// </summary>
        /// <returns></returns>
        Task<string> GetAlertImageBase64String(Alert alert, AlertTypeSync alertTemplate = null);
    }
}
