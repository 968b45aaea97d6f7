/*
 * Fetches the supported app version information from its source.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    public interface IMinAppVersionRepository
    {
        Task<AppVersionSupport> Get();
    }
}
