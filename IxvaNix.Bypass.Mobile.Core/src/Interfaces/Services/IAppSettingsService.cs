using System.Collections.Generic;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    /// <summary>
    /// Stores settings per user and globally.
    /// </summary>
    public interface IAppSettingsService
    {
        /// <summary>
        /// Deletes a setting for all users. This is only valid for admins.
        /// </summary>
        /// <param name="settingName">Setting name.</param>
        /// <param name="username">Username.</param>
        /// <returns></returns>
        Task<bool> Delete(string settingName, string username);

        /// <summary>
        /// /// Deletes all app settings for the user.
        /// </summary>
        /// <param name="username">Username to delete with.</param>
        /// <returns></returns>
        Task<int> DeleteAll(string username);

        /// <summary>
        /// Gets a global setting.
        /// </summary>
        /// <returns>A globa setting.</returns>
        /// <param name="settingName">Setting name.</param>
        Task<AppSetting> GetGlobalSetting(string settingName);

        /// <summary>
        /// Gets all global settings.
        /// </summary>
        /// <returns></returns>
        Task<List<AppSetting>> GetGlobalSettings();

        /// <summary>
        /// Gets a user's specific application setting.
        /// </summary>
        /// <returns>A user setting.</returns>
        /// <param name="settingName">Setting name.</param>
        /// <param name="username">Username.</param>
        Task<AppSetting> GetUserSetting(string settingName, string username);

        /// <summary>
        /// Gets a user's application settings.
        /// </summary>
        /// <param name="username">Username.</param>
        Task<List<AppSetting>> GetUserSettings(string username);

        /// <summary>
        /// Saves the global setting.
        /// </summary>
        /// <returns><c>true</c>, if global setting was saved, <c>false</c> otherwise.</returns>
        /// <param name="settingName">Setting name.</param>
        /// <param name="settingValue">Setting value.</param>
        Task<bool> SaveGlobalSetting(string settingName,
            string settingValue);

        /// <summary>
        /// Saves the user setting.
        /// </summary>
        /// <returns><c>true</c>, if user setting was saved, <c>false</c> otherwise.</returns>
        /// <param name="settingName">Setting name.</param>
        /// <param name="settingValue">Setting value.</param>
        /// <param name="username">Username to save to. This is only valid for admins. Default username is the current username.</param>
        Task<bool> SaveUserSetting(string settingName,
            string settingValue, string username);

        /// <summary>
        /// Drops all stored settings.
        /// </summary>
        Task DropAppSettings();
    }
}
