using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Droid.Generic;

[assembly: Xamarin.Forms.Dependency(typeof(IxvaNix.Bypass.Mobile.Droid.Dependencies.DeviceInfoService))]
namespace IxvaNix.Bypass.Mobile.Droid.Dependencies
{
    /// <summary>
    /// DependencyService finds this class through the assembly attribute above. That needs a public
    /// parameterless constructor, which the implicit one provides.
    /// </summary>
    public class DeviceInfoService : IDeviceInfoService
    {
        public string GetDeviceId()
        {
            return DeviceIdHelper.GetUniqueDeviceIdentifier();
        }
    }
}
