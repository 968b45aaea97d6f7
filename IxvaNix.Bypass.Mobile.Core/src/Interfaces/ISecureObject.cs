/*
 * An object that turns itself into bytes and reports whether decoding bytes succeeded.
 */
namespace IxvaNix.Bypass.Mobile.Core.Interfaces
{
    public interface ISecureObject
    {
        string Key { get; }

        bool Decode(byte[] encodedData);

        byte[] Encode();
    }
}
