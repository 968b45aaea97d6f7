/*
 * Scans for installed telematics provider apps and asks one, by package name, for its vehicle
 * identifier.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    public interface IOpenCabTelematicsService
    {
        Task<string> GetVinIdentifier(string packageName);
        Task<List<TelematicProviderConfiguration>> ScanForProviders();
    }
}
