using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using IxvaNix.Bypass.Mobile.Core.Implementation.TelematicsServiceProviders;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.TelematicsServiceProviders;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Droid.Extensions;
using IxvaNix.Bypass.Mobile.Droid.Services.Interfaces;
using Serilog;

namespace IxvaNix.Bypass.Mobile.Droid.Services
{
    /// <summary>
    /// Finds the telematics provider that launched the app, from the launch intent's
    /// ixvanixmotion link or from its IntegrationPartner extra (and VIN extra), and integrates it.
    /// </summary>
    public class TSPPlatformService : ITSPPlatformService
    {
        private const string DeepLinkScheme = "ixvanixmotion";

        private readonly ITSPIntegrationService _tspIntegrationService;
        private readonly ITspConfigurationRepository _tspConfigurationRepository;
        private readonly IOpenCabTelematicsService _openCabTelematicsService;

        public TSPPlatformService(ITSPIntegrationService tspIntegrationService, ITspConfigurationRepository tspConfigurationRepository,
            IOpenCabTelematicsService openCabTelematicsService)
        {
            _tspIntegrationService = tspIntegrationService;
            _tspConfigurationRepository = tspConfigurationRepository;
            _openCabTelematicsService = openCabTelematicsService;
        }

        /// <summary>
        /// Null when the intent names no provider, or names one that is not configured.
        /// </summary>
        public async Task<ITSP> GetTSPFromIntent(Intent oIntent)
        {
            if (oIntent == null)
                return null;

            if (string.Equals(oIntent.Data?.Scheme, DeepLinkScheme, StringComparison.OrdinalIgnoreCase))
                return await _tspIntegrationService.GetTSPFromUri(new Uri(oIntent.Data.ToString()));

            var partner = oIntent.GetIntegrationPartner();
            switch (partner)
            {
                case TelematicsProvider.None:
                    return null;
                case TelematicsProvider.OpenCab:
                    // An OpenCab provider is an app found on the phone, not a configured one.
                    var packageId = oIntent.GetOpenCabPackageId();
                    var providers = await _openCabTelematicsService.ScanForProviders();
                    return await _tspIntegrationService.GetTSPFromProviderConfiguration(providers.FirstOrDefault(p => p.PackageName == packageId));
                default:
                    var tsp = await _tspIntegrationService.GetTSPFromProviderConfiguration(await _tspConfigurationRepository.GetTelematicProviderById(partner));
                    // A provider's own launch (WheelsInMotionReceiver) names the vehicle in the VIN extra.
                    if (tsp is BaseTSP baseTsp && !string.IsNullOrWhiteSpace(oIntent.GetVin()))
                        baseTsp.VIN = oIntent.GetVin();
                    return tsp;
            }
        }

        public async Task IntegrateTSP(Intent intent)
        {
            var tsp = await GetTSPFromIntent(intent);
            if (tsp == null)
            {
                Log.Debug("No telematics provider in intent {Intent}", intent);
                return;
            }

            await _tspIntegrationService.IntegrateTSP(tsp);
        }
    }
}
