using System.Collections.Generic;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    /// <summary>
    /// Stores per-user settings as name and value text pairs.
    /// </summary>
    public interface IAppSettingsRepository
    {
        /// <summary>
        /// Deletes an app setting for all users. This is an admin function, and this must be run by an admin.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <param name="settingName">Setting name.</param>
        /// <returns>The number of rows affected.</returns>
        Task<int> Delete(string username, string settingName);

        /// <summary>
        /// Deletes all app settings for the user.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <returns>The number of rows affected.</returns>
        Task<int> DeleteAll(string username);

        /// <summary>
        /// Gets all app settings for a user.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <returns>A collection of user application settings.</returns>
        Task<List<AppSetting>> Get(string username);

        /// <summary>
        /// Gets a user application setting.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <param name="settingName">Setting name.</param>
        /// <returns>Application setting objects.</returns>
        Task<AppSetting> Get(string username,
            string settingName);

        /// <summary>
        /// Saves a user application setting.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <param name="settingName">Setting name.</param>
        /// <param name="settingValue">Setting value.</param>
        /// <returns>The results.</returns>
        Task<int> Save(string username, string settingName,
            string settingValue);

        /// <summary>
        /// Drops the whole settings table, so all users lose their stored settings.
        /// </summary>
        Task DropAppSettingsTable();
    }
}
