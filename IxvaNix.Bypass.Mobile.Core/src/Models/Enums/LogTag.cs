/*
 * Tags for log entries; zero, the default, is Unknown.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    public enum LogTag
    {
        Unknown = 0,
        Lifecycle = 1
    }
}
