/*
 * Exception subclass whose only constructor sets no message, so callers recognise it by its type
 * alone.
 */
using System;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Exceptions
{
    public class ErrorRetrievingVinFromProviderException : Exception
    {
        public ErrorRetrievingVinFromProviderException()
        {
        }
    }
}
