/*
 * Stores and retrieves untyped objects by string key; callers cast on read.
 */
namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
	public interface ICacheService
    {
        void SaveObject(string key, object value);

        object GetObject(string key);
    }
}
