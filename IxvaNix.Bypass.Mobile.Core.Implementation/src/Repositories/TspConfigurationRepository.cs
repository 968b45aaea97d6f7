/*
 * Supplies the catalogue of telematics provider apps, which other code can look up by provider
 * enum or by package name. GetTelematicsProviders builds a hard-coded list once, drops each entry
 * whose Platforms does not contain the current runtime platform, and keeps the result in a field.
 * All three lookup methods go through that method, so whichever is called first triggers the
 * build, and every later call searches the same cached list. No method in this class makes a
 * network call, even though the class derives from BaseRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    /// <summary>
    /// Holds the fixed list of supported telematics apps, filtered to the current runtime platform.
    /// It is built once and cached.
    /// </summary>
    public class TspConfigurationRepository : BaseRepository, ITspConfigurationRepository
    {
        /// <summary>
        /// Null until the first GetTelematicsProviders call. After that it holds the
        /// platform-filtered list and is never rebuilt, so the runtime platform is read only once.
        /// </summary>
        List<TelematicProviderConfiguration> telematicProviderConfigurations;
        /// <summary>
        /// The list is not built here. Construction only hands the HTTP client factory and the
        /// authentication service to the base class.
        /// </summary>
        public TspConfigurationRepository(IHttpClientFactoryService clientFactory, IAuthenticationService authenticationService) : base(clientFactory, authenticationService)
        {
        }

        /// <summary>
        /// Nothing is awaited, so the returned task is already complete when the caller gets it.
        /// </summary>
        public Task<List<TelematicProviderConfiguration>> GetTelematicsProviders()
        {
            // The first call builds and filters the list. Later calls return the same cached
            // instance, so changes made by callers persist across calls.
            if (telematicProviderConfigurations == null)
            {

                // Platform matching compares strings. On Android, Device.RuntimePlatform is
                // "Android", which equals DevicePlatform.Android.ToString(), so Geotab survives
                // there because it lists both Android and iOS. Entries that do not set Platforms
                // depend on the model's default value for that property.
                telematicProviderConfigurations = new List<TelematicProviderConfiguration>
                {
                    new TelematicProviderConfiguration
                    {
                        // Placeholder entry for the Unknown provider, which has no package. It is
                        // kept only if its Platforms contains the current platform.
                        Name = "_",
                        Provider = TelematicsProvider.Unknown,
                        PackageName = null,
                        IsAppToAppIntegration = false,
                        IsAllowedToManuallyIntegrate = false
                    },
                    new TelematicProviderConfiguration
                    {
                        Provider = TelematicsProvider.Pedigree,
                        Name = "Pedigree",
                        IsAppToAppIntegration = false,
                        PackageName = "edu.ndsu.cnse.pedigree.android.eobr",
                        IncomingDeepLinkPath = "home/",
                        LaunchDeepLink = "pedigreetechnologies://pov"
                    },
                    new TelematicProviderConfiguration
                    {
                        Provider = TelematicsProvider.Geotab,
                        Name = "GeoTab",
                        IsAppToAppIntegration = false,
                        PackageName = "com.geotab.androidCheckmate",
                        IncomingDeepLinkPath = "main/geotab",
                        LaunchDeepLink = "geotabdrive://main",
                        Platforms = new []{DevicePlatform.Android.ToString(), DevicePlatform.iOS.ToString()}
                    },
                    new TelematicProviderConfiguration
                    {
                        Provider = TelematicsProvider.Zonar,
                        Name = "Coretex Drive",
                        IsAppToAppIntegration = true,
                        PackageName = "com.itelematic.drive.dashboard",
                        RequiredPermissions = TelematicProviderConfigurationHelpers.DefaultPermissions
                            .Concat(new [] { PPPermissions.CameraRestricted }).ToArray()
                    },
                    new TelematicProviderConfiguration
                    {
                        Provider = TelematicsProvider.Samsara,
                        Name = "Samsara",
                        IsAppToAppIntegration = true,
                        PackageName = "com.samsara.driver",
                        IncomingDeepLinkPath = "samsaratile",
                    },
                    new TelematicProviderConfiguration
                    {
                        Provider = TelematicsProvider.Omnitracs,
                        Name = "Omnitracs",
                        IsAppToAppIntegration = true,
                        PackageName = "cloud.milesahead.drive",
                    },
                    new TelematicProviderConfiguration
                    {
                        Provider = TelematicsProvider.Ixvanix,
                        Name = "PS Companion App",
                        IsAppToAppIntegration = true,
                        PackageName = "com.ixvanix.mobile.tsp",
                        ReturnToTSPOnDriveMode = ReturnToTspBehavior.AfterDrivingMode,
                        ReturnToTSPOnAlertQueueCleared = ReturnToTspBehavior.None,
                        IsAllowedToManuallyIntegrate = false,
                        IsForegroundIxvaNixForDecisions = false,
                        RequiredPermissions = TelematicProviderConfigurationHelpers.DefaultPermissions
                            .Concat(new[] {PPPermissions.CameraRestricted}).ToArray(),
                        BroadcastDriveModeHeartbeatIntents = true
                    },
                }
                .Where(configuration => configuration.Platforms.Contains(Device.RuntimePlatform))
                .ToList();
            }

            // The same list instance is returned on every call, so a caller that adds or removes
            // entries changes what later lookups see.
            return Task.FromResult(telematicProviderConfigurations);
        }

        /// <summary>
        /// If two entries shared a Provider value, FirstOrDefault would return the one listed
        /// earlier.
        /// </summary>
        public async Task<TelematicProviderConfiguration> GetTelematicProviderById(TelematicsProvider provider)
        {
            // Calling GetTelematicsProviders instead of reading the field makes sure the list is
            // built even when this is the first lookup. The local variable shadows the field but
            // refers to the same list.
            var telematicProviderConfigurations = await GetTelematicsProviders();

            // Returns null when the provider is not in the list for this platform.
            return telematicProviderConfigurations.FirstOrDefault(x => x.Provider == provider);
        }
        public async Task<TelematicProviderConfiguration> GetTelematicProviderByPackageId(string packageId)
        {
            // The Unknown placeholder has a null PackageName, and string.Equals treats two nulls
            // as equal. So a null packageId returns that placeholder whenever it survived the
            // platform filter, and null otherwise.
            var telematicProviderConfigurations = await GetTelematicsProviders();

            // Matches the package name case-insensitively, and returns null when nothing matches.
            return telematicProviderConfigurations.FirstOrDefault(config => string.Equals(config.PackageName, packageId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A package counts as approved only if it appears in the platform-filtered list.
        /// </summary>
        public async Task<bool> CheckIsApprovedProvider(string packageId)
        {
            // Shares the cached list with the other lookups, so approval follows the same platform
            // filtering.
            var telematicProviderConfigurations = await GetTelematicsProviders();

            // The same null rule applies here. CheckIsApprovedProvider(null) gives true when the
            // Unknown placeholder is in the filtered list, and false when it is not.
            return telematicProviderConfigurations.Any(config => string.Equals(config.PackageName, packageId, StringComparison.OrdinalIgnoreCase));
        }
    }
}
