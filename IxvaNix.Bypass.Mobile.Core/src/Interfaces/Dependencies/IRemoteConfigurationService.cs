/*
 * Remote settings source with initialization, manual or background refresh, and typed lookups of
 * values by key.
 */
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    public interface IRemoteConfigurationService
    {
        Task Initialize();

        Task Refresh();

        Task StartRefreshService();

        Task StopRefreshService();

        Task<T> GetAsync<T>(string key);
    }
}
