using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace IxvaNix.Bypass.Mobile.Core.Generic
{
    /// <summary>
    /// Calls an async callback on the thread pool, first after dueTime ms, then periodTime ms
    /// after each call has finished, so calls never overlap. A periodTime of 0 or less
    /// (Timeout.Infinite included) calls once; a dueTime of Timeout.Infinite never calls. An
    /// exception in the callback is logged and the timer goes on. CancelAll stops every timer
    /// alive; timers made after it are stopped too until Init is called.
    /// </summary>
    public sealed class Timer : IDisposable
    {
        private static readonly object AllTimersLock = new object();

        private static CancellationTokenSource _allTimers = new CancellationTokenSource();

        private readonly CancellationTokenSource _cancellation;

        private readonly TimerCallback _callback;

        private readonly object _state;

        public Timer(TimerCallback callback, object state, int dueTime, int periodTime)
        {
            _callback = callback ?? throw new ArgumentNullException(nameof(callback));
            _state = state;

            lock (AllTimersLock)
            {
                _cancellation = CancellationTokenSource.CreateLinkedTokenSource(_allTimers.Token);
            }

            Token = _cancellation.Token;
            Task.Run(() => Run(dueTime, periodTime));
        }

        public CancellationToken Token { get; }

        public bool IsCancellationRequested => Token.IsCancellationRequested;

        /// <summary>
        /// Lets timers run again after CancelAll.
        /// </summary>
        public static void Init()
        {
            lock (AllTimersLock)
            {
                if (_allTimers.IsCancellationRequested)
                {
                    _allTimers = new CancellationTokenSource();
                }
            }
        }

        public static void CancelAll()
        {
            lock (AllTimersLock)
            {
                _allTimers.Cancel();
            }
        }

        public void Cancel()
        {
            try
            {
                _cancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The timer has already run its course.
            }
        }

        public void Dispose()
        {
            Cancel();
        }

        private async Task Run(int dueTime, int periodTime)
        {
            try
            {
                if (dueTime == Timeout.Infinite)
                {
                    return;
                }

                await Task.Delay(Math.Max(0, dueTime), Token).ConfigureAwait(false);

                while (!Token.IsCancellationRequested)
                {
                    try
                    {
                        await _callback(_state).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) when (Token.IsCancellationRequested)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Timer callback failed");
                    }

                    if (periodTime <= 0)
                    {
                        return;
                    }

                    await Task.Delay(periodTime, Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Drops the link to the shared source, so finished timers are not kept alive.
                _cancellation.Dispose();
            }
        }
    }
}
