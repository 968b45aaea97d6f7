/*
 * Asynchronously reports whether location access is allowed; by default it only checks and does
 * not request it.
 */
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IPermissionsService
    {
        Task<bool> IsLocationAllowed(bool requestPermission = false);
    }
}
