/*
 * Finds installed apps that publish an OpenCab vehicle-information content provider and reads the
 * vehicle VIN from one of them. ScanForProviders keeps each matching provider in an instance list
 * and returns one configuration per match. GetVinIdentifier then looks up a provider in that list
 * by package name, so it returns null for a package until a scan on the same instance has found
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Java.Lang;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using Serilog;
using Application = Android.App.Application;

[assembly: Xamarin.Forms.Dependency(typeof(IxvaNix.Bypass.Mobile.Droid.Dependencies.OpenCab.OpenCabIntegrationService))]
namespace IxvaNix.Bypass.Mobile.Droid.Dependencies.OpenCab
{
    public class OpenCabIntegrationService : IOpenCabTelematicsService
    {
        private const string Tag = nameof(OpenCabIntegrationService);

        /// <summary>
        /// Only ScanForProviders adds to this list and nothing clears it, so repeated scans add
        /// duplicates and lookups take the first match.
        /// </summary>
        private List<ProviderInfo> providers;

        public OpenCabIntegrationService()
        {
            providers = new List<ProviderInfo>();
        }

        public async Task<string> GetVinIdentifier(string packageName)
        {
            try
            {
                var provider = providers.FirstOrDefault(x => x.PackageName == packageName);
                if (provider != null)
                {
                    var uri = Uri.Parse("content://" + provider.Authority);
                    var result = Application.Context?.ContentResolver?.Call(uri, 
                        OpenCabVehicleInformationContract.METHOD_GET_VEHICLE_INFORMATION, 
                        OpenCabVehicleInformationContract.VERSION, 
                        null);
                    // The bundle holds a parcelable written by another app. Giving it this
                    // assembly's class loader lets the bundle rebuild it as
                    // OpenCabVehicleInfoParcelable, whose registered Java name matches.
                    result?.SetClassLoader(Class.FromType(typeof(OpenCabVehicleInfoParcelable)).ClassLoader);
                    var answer = result?.GetParcelable(OpenCabVehicleInformationContract.KEY_VEHICLE_INFORMATION);
                    if (answer == null)
                        return null;
                    return ((OpenCabVehicleInfoParcelable)answer).Vehicle?.Vin;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error getting vin identifier");
                return null;
            }
            // Reached when no scanned provider has the given package name.
            return null;
        }

        public Task<List<Core.Models.TelematicProviderConfiguration>> ScanForProviders()
        {
            var telematicProviderConfigurations = new List<Core.Models.TelematicProviderConfiguration>();
            try
            {
                var packages = Application.Context.PackageManager.GetInstalledPackages(PackageInfoFlags.Providers);

                foreach (var package in packages)
                {
                    // Packages with no providers report null or an empty list and are skipped.
                    if(package.Providers?.Any() ?? false)
                        foreach (var provider in package.Providers)
                        {
                            // Matching is by suffix, so an authority that puts its own prefix in
                            // front of the standard one is still accepted.
                            if (!string.IsNullOrEmpty(provider.Authority) && provider.Authority.EndsWith(OpenCabVehicleInformationContract.AUTHORITY))
                            {
                                providers.Add(provider);
                                // A label that loads as null becomes an empty name.
                                var name = package.ApplicationInfo.LoadLabel(Application.Context.PackageManager) ?? "";
                                var tspConfig = Core.Models.TelematicProviderConfigurationHelpers.GetOpenCabTelematicProviderConfiguration(name, package.PackageName);
                                Log.Debug("Found OpenCab PackageName: {tspPackageName} Name: {tspName}", tspConfig.PackageName, tspConfig.Name);
                                telematicProviderConfigurations.Add(tspConfig);
                            }
                        }
                }
            }
            catch (System.Exception ex)
            {
                // An error ends the scan, but the configurations found before it are still
                // returned.
                Log.Error(ex, "Error scanning for providers");
            }

            return Task.FromResult(telematicProviderConfigurations);
        }
    }
}
