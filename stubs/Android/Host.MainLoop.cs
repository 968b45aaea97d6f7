// Stands in for the Android platform: the main thread and its message loop (android.os.Looper /
// Handler). One dedicated thread, started on first use, runs the posted work in order of due time;
// it is the dispatcher behind Device.BeginInvokeOnMainThread and Device.StartTimer and carries a
// SynchronizationContext, so awaits begun on it come back to it.
//
// Host API (for the phone stand-in stubs/PhoneHost and for tests):
//   MainLoop.Post(action) / MainLoop.PostDelayed(action, delay)  queue work on the main thread
//   MainLoop.Invoke(action) / MainLoop.Invoke(func)               run on the main thread and wait for it
//   MainLoop.WaitUntilIdle(timeoutMs)   wait until no work is due, none runs and no HTTP request
//                                       through AndroidClientHandler is pending; false on timeout
//   MainLoop.RunFor(ms)                 let the loop run for ms, then wait until idle
//   MainLoop.WaitUntil(condition, timeoutMs)  poll a condition (evaluated on the main thread)
//   MainLoop.IsMainThread, MainLoop.Exceptions (what escaped work items, also printed),
//   MainLoop.AfterWork (raised on the main thread after each work item)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.Host
{
    public static class MainLoop
    {
        static readonly object Gate = new object();
        static readonly List<(long Due, long Seq, Action Work)> Queue = new List<(long, long, Action)>();
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        static Thread _thread;
        static long _seq;
        static bool _running;
        static int _pendingExternal;

        /// <summary>Exceptions that escaped main-thread work (on a phone the app would crash).</summary>
        public static List<Exception> Exceptions { get; } = new List<Exception>();

        /// <summary>Raised on the main thread after each work item.</summary>
        public static event Action AfterWork;

        public static bool IsMainThread => Thread.CurrentThread == _thread;

        public static void Post(Action work) => PostDelayed(work, TimeSpan.Zero);

        public static void PostDelayed(Action work, TimeSpan delay)
        {
            lock (Gate)
            {
                EnsureThread();
                var due = Clock.ElapsedMilliseconds + (long)Math.Max(0, delay.TotalMilliseconds);
                var item = (due, _seq++, work);
                var index = Queue.FindIndex(q => q.Due > due);
                Queue.Insert(index < 0 ? Queue.Count : index, item);
                Monitor.PulseAll(Gate);
            }
        }

        public static void Invoke(Action work) => Invoke<object>(() => { work(); return null; });

        public static T Invoke<T>(Func<T> work)
        {
            if (IsMainThread)
                return work();

            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { result = work(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public static bool WaitUntilIdle(int timeoutMs = 10000)
        {
            var end = Clock.ElapsedMilliseconds + timeoutMs;
            var idleSince = -1L;
            while (Clock.ElapsedMilliseconds < end)
            {
                bool idle;
                lock (Gate)
                    idle = !_running && _pendingExternal == 0 && (Queue.Count == 0 || Queue[0].Due > Clock.ElapsedMilliseconds);
                if (!idle)
                    idleSince = -1;
                else if (idleSince < 0)
                    idleSince = Clock.ElapsedMilliseconds;
                else if (Clock.ElapsedMilliseconds - idleSince >= 30)
                    return true; // idle long enough for thread-pool continuations to have posted back
                Thread.Sleep(5);
            }
            return false;
        }

        public static bool RunFor(int ms, int idleTimeoutMs = 10000)
        {
            Thread.Sleep(ms);
            return WaitUntilIdle(idleTimeoutMs);
        }

        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = Clock.ElapsedMilliseconds + timeoutMs;
            while (!Invoke(condition))
            {
                if (Clock.ElapsedMilliseconds >= end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Work outside the loop that WaitUntilIdle waits for (a pending HTTP request).</summary>
        internal static void BeginExternal() { lock (Gate) _pendingExternal++; }
        internal static void EndExternal() { lock (Gate) _pendingExternal--; }

        static void EnsureThread()
        {
            if (_thread != null)
                return;
            _thread = new Thread(Run) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext());
            while (true)
            {
                Action work;
                lock (Gate)
                {
                    while (Queue.Count == 0 || Queue[0].Due > Clock.ElapsedMilliseconds)
                    {
                        var wait = Queue.Count == 0 ? Timeout.Infinite : (int)Math.Max(1, Queue[0].Due - Clock.ElapsedMilliseconds);
                        Monitor.Wait(Gate, wait);
                    }
                    work = Queue[0].Work;
                    Queue.RemoveAt(0);
                    _running = true;
                }

                try
                {
                    work();
                    AfterWork?.Invoke();
                }
                catch (Exception e)
                {
                    lock (Exceptions)
                        Exceptions.Add(e);
                    Phone.Print("[main thread exception] " + e);
                }
                finally
                {
                    lock (Gate)
                        _running = false;
                }
            }
        }

        sealed class MainLoopSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => MainLoop.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
