/*
 * Contract for keyed secret storage: Store takes no key, so each object's own Key picks its slot,
 * and Retrieve's new() constraint lets an implementation build the target before decoding.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    public interface ISecureStorageService
    {
        bool Contains(string key);

        void Delete(string key);

        T Retrieve<T>(string key) where T : class, ISecureObject, new();

        void Store<T>(T secureObject) where T : class, ISecureObject, new();
    }
}
