using IxvaNix.Bypass.Mobile.Core.Models;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    /// <summary>
    /// Holds account alert settings and user choices.
    /// </summary>
    public interface IAlertSettingsService
    {
        /// <summary>
        /// Refresh the alert settings.
        /// </summary>
        /// <returns>The refresh.</returns>
        /// <param name="accountNumber">Account number.</param>
        Task Refresh(int accountNumber);

        /// <summary>
        /// Returns the settings after the user's choices are applied.
        /// </summary>
        Task<DerivedAlertConfig> Get();

        /// <summary>
        /// Determines whether this instance is category enabled the specified categoryName.
        /// </summary>
        /// <returns><c>true</c> if this instance is category enabled the specified categoryName; otherwise, <c>false</c>.</returns>
        /// <param name="categoryName">Category name.</param>
        Task<bool> IsCategoryEnabled(string categoryName);

        /// <summary>
        /// Tells whether the alert feature as a whole is turned on.
        /// </summary>
        Task<bool> IsFeatureEnabled();

        /// <summary>
        /// Saves the user's choice for one category.
        /// </summary>
        Task SaveUserCategoryPreference(string categoryName, bool enabled);

        Task SaveUserFeaturePreference(bool enabled);
        /// <summary>
        /// Saves whether push notifications are wanted.
        /// </summary>
        Task SaveUserPushNotifPreference(bool enabled);
    }

}
