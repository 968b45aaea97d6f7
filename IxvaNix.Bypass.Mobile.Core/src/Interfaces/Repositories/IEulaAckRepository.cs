/*
 * Posts EULA acknowledgment details and reports success as a boolean.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    public interface IEulaAckRepository
    {
        Task<bool> PostAcknowledgmentInfo(EulaAckInfo info);
    }
}
