/*
 * Device time plus its offset from NTP time, the time elapsed since that offset was measured, and
 * the margin of error.
 */
using System;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class NtpTimestamp
    {
        public DateTimeOffset CurrentDeviceTime { get; set; }
        public TimeSpan NtpAndSystemTimeDelta { get; set; }
        public TimeSpan TimeElapsedSinceCalculatingDelta { get; set; }
        public TimeSpan MarginOfError { get; set; }
    }
}
