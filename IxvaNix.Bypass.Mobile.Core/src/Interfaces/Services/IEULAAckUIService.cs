/*
 * Checks, through the UI, whether the user has accepted the EULA.
 */
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IEULAAckUIService
    {
        Task<bool> CheckForEulaAcceptance();
    }
}
