/*
 * Night mode: initialize, apply the theme, and save or read the stored setting.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface INighttimeModeService
    {
        Task Initialize();
        Task SetTheme();
        Task SaveSetting(NighttimeModeSetting setting);
        Task<NighttimeModeSetting> GetSetting();
    }
}
