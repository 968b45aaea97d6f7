/*
 * Telematics provider that takes the VIN from the launching URI. Failing that, it uses the VIN
 * saved in app settings, but only when the saved provider is Pedigree.
 */
using System.Text.RegularExpressions;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using Serilog;
using System;
using System.Threading.Tasks;
using FreshMvvm;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.TelematicsServiceProviders
{
    public class PedigreeTSP : BaseTSP
    {
        /// <summary>
        /// The format placeholders receive the host, path and tsp patterns, and the doubled braces
        /// come out of string.Format as the {16,20} length quantifier. The query must hold one or
        /// more vin or tsp parameters, separated by &amp; or commas.
        /// </summary>
        private const string BaseRegex = @"ixvanixmotion://(?<host>{0})(?<path>{1})\?(?:(vin=(?<vin>[(A-H|J-N|P|R-Z|0-9)]{{16,20}})|(tsp=(?<tsp>{2})))[,&]*)+";
        private static string _uriRegex = string.Format(BaseRegex, "home", "[^?]*", "pedigree");
        /// <summary>
        /// ExplicitCapture keeps only the named groups, and matching ignores case.
        /// </summary>
        private Regex _uriParser = new Regex(_uriRegex, RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);

        public PedigreeTSP(TelematicProviderConfiguration configuration, Uri uri)
            : base(configuration)
        {
            ParseUriForVin(uri);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // A VIN taken from the URI wins over the stored one.
            if (!string.IsNullOrWhiteSpace(VIN))
            {
                return;
            }
     
            // Try capturing existing vin stored at the app level if it exists
            var appSettingsService = FreshIOC.Container.Resolve<IAppSettingsService>();
            var providerSetting = await appSettingsService.GetGlobalSetting("TelematicsProvider");

            // The stored VIN is used only when the stored provider is Pedigree, so a VIN saved for
            // another provider is not reused.
            if (!string.IsNullOrEmpty(providerSetting?.Value) && (TelematicsProvider)Enum.Parse(typeof(TelematicsProvider), providerSetting.Value) == TelematicsProvider.Pedigree)
            {
                var vinSetting = await appSettingsService.GetGlobalSetting(AppConstants.Settings.Vin);

                if (!string.IsNullOrWhiteSpace(vinSetting?.Value))
                {
                    VIN = vinSetting.Value;
                    Log.Warning("Found existing VIN in AppSettings: {VIN}", VIN);
                }
            }
        }

        private void ParseUriForVin(System.Uri uri)
        {
            // A null URI leaves VIN at its default empty string.
            if (uri != null)
            {
                var match = _uriParser.Match(uri.ToString());
                if (match.Success)
                {
                    // If only tsp matched, the vin group is empty, so VIN becomes empty and
                    // Initialize falls back to the stored VIN.
                    VIN = match.Groups["vin"].Value;
                    Log.Debug("Found VIN in Pedigree URI: {VIN}", VIN);
                }
            }
        }
    }
}
