/*
 * Looks up telematics provider configurations: the full list, one by provider enum value, or one
 * by app package id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    public interface ITspConfigurationRepository
    {
        Task<List<TelematicProviderConfiguration>> GetTelematicsProviders();
        Task<TelematicProviderConfiguration> GetTelematicProviderById(TelematicsProvider provider);
        /// <summary>
        /// Reports whether the package id belongs to an approved provider.
        /// </summary>
        Task<bool> CheckIsApprovedProvider(string packageId);
        Task<TelematicProviderConfiguration> GetTelematicProviderByPackageId(string packageId);
    }
}
