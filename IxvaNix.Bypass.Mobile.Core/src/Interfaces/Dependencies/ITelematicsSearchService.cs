/*
 * Checks whether an app with the given package name is installed on the device.
 */
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    public interface ITelematicsSearchService
    {
        Task<bool> IsApplicationInstalled(string packageName);
    }
}
