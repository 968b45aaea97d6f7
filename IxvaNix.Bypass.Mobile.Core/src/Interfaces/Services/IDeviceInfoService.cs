/*
 * Returns a string identifier for the current device.
 */
namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
	public interface IDeviceInfoService
    {
		string GetDeviceId();
    }
}
