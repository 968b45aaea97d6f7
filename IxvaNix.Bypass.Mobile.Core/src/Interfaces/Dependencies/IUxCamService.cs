/*
 * Starts and stops an external capture service, attaches user and provider ids, and can opt out
 * when stopping.
 */
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    public interface IUxCamService
    {
        Task StartCamService();

        void SetUserInfo(string userId, string tspId);
        void StopCamService(bool optOut = false);
    }
}
