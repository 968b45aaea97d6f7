/*
 * Keeps the fastest of up to three NTP samples and reports it as an offset from the device clock.
 * GetNtpTime may call RefreshTime first, then builds an NtpTimestamp from the three stored fields.
 * RefreshTime times each repository call with a Stopwatch and overwrites those fields only when it
 * kept a usable sample, so an earlier sample survives a failed refresh.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class NtpService : INtpService
    {
        private INtpRepository _ntpRepository;

        /// <summary>
        /// Device time when the kept sample arrived; it stays DateTimeOffset.MinValue, the default,
        /// until a first refresh succeeds.
        /// </summary>
        private DateTimeOffset _fetchTime;
        private DateTimeOffset _ntpTime;
        private TimeSpan _latency;

        public NtpService(INtpRepository ntpRep)
        {
            _ntpRepository = ntpRep;
        }

        public async Task<NtpTimestamp> GetNtpTime(bool forceRefresh, DateTimeOffset currentTime)
        {
            if (forceRefresh)
            {
                await RefreshTime();
            }

            // Null means no sample has ever been kept, even straight after a forced refresh.
            if (_fetchTime == DateTimeOffset.MinValue)
                return null;

            // Example: a sample received at device time 10:00:00 that read 10:00:02 gives a delta
            // of +2 s. With currentTime 10:05:00 the elapsed time is 5 min, and NTP time is then
            // about currentTime plus the delta.
            var ntpDelta = _ntpTime.Subtract(_fetchTime);
            var elapsedTime = currentTime - _fetchTime;

            return new NtpTimestamp
            {
                CurrentDeviceTime = currentTime,
                NtpAndSystemTimeDelta = ntpDelta,
                TimeElapsedSinceCalculatingDelta = elapsedTime,
                MarginOfError = _latency
            };
        }

        private async Task RefreshTime()
        {
            var sw = new Stopwatch();
            var retryCount = 0;

            var targetTime = DateTimeOffset.MinValue;
            var targetNow = DateTimeOffset.MinValue;
            var targetLatency = TimeSpan.MaxValue;

            // Each pass is one attempt, and a thrown call counts too, because continue in a
            // do-while jumps to the condition. The loop stops after three attempts or once a kept
            // sample took 250 ms or less. Timings of 400, 300 and 350 ms keep the 300 ms sample.
            do
            {
                sw.Start();
                DateTimeOffset fetchedTime;
                try
                {
                    fetchedTime = await _ntpRepository.GetNtpTime();
                }
                catch (Exception)
                {
                    sw.Reset();
                    retryCount++;
                    continue;
                }
                // Read after the call returns, so the stored device time matches the moment the
                // answer arrived.
                var fetchedTimeNow = DateTimeOffset.Now;
                var elapsedTime = sw.Elapsed;
                sw.Reset();

                // A year of 1900 or earlier is an invalid answer and is never kept, but it still
                // uses up an attempt. Samples that took 500 ms or more are never kept either,
                // because the round trip is reported as the margin of error.
                if (fetchedTime.Year > 1900 && elapsedTime < TimeSpan.FromMilliseconds(500) && elapsedTime < targetLatency)
                {
                    targetTime = fetchedTime;
                    targetNow = fetchedTimeNow;
                    targetLatency = elapsedTime;
                }

                retryCount++;
            } while (retryCount < 3 && targetLatency > TimeSpan.FromMilliseconds(250));

            // Nothing was kept, so the previous sample stays in place.
            if (targetLatency == TimeSpan.MaxValue || targetTime == DateTimeOffset.MinValue)
                return;

            _fetchTime = targetNow;
            _ntpTime = targetTime;
            _latency = targetLatency;
        }
    }
}
