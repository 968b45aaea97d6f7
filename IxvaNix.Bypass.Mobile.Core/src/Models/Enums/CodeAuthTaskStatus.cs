/*
 * Outcome of a code authentication task; the default value zero is Failed.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    public enum CodeAuthTaskStatus
    {
        Failed,
        Success
    }
}
