/*
 * Opens a URL in the browser or opens the app store.
 */
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IDeviceService
    {
        Task OpenBrowseUrl(string url);

        Task OpenAppStore();
    }
}
