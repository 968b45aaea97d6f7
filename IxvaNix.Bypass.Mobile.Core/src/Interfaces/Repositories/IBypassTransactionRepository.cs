using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    /// <summary>
    /// Bypass transaction repository interface.
    /// </summary>
    public interface IBypassTransactionRepository
    {
        /// <summary>
        /// Sends a bypass event to the backend as a transaction.
        /// </summary>
        Task PostTransaction(BypassEvent evt);
    }
}
