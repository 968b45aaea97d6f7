using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    /// <summary>
    /// Reads alert settings for an account from its number.
    /// </summary>
    public interface IAlertSettingsRepository
    {
        /// <summary>
        /// Gets the alert settings.
        /// </summary>
        /// <returns>The alert settings.</returns>
        /// <param name="accountNumber">Account Number</param>
        Task<AlertSetting> GetAsync(int accountNumber);

    }
}
