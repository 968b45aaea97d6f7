using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    /// <summary>
    /// Alert event repository interface.
    /// </summary>
    public interface IAlertEventRepository
    {
        /// <summary>
        /// Sends one alert event to the backend.
        /// </summary>
        Task PostEvent(AlertEvent evt);
    }
}
