using System;
using System.Threading.Tasks;
using Serilog;

namespace IxvaNix.Bypass.Mobile.Core.Helpers
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Runs the delegate on the thread pool and blocks until it ends, so continuations never
        /// wait for the blocked caller's SynchronizationContext (the main thread's loop). A fault
        /// is rethrown as the task's own exception, not as an AggregateException.
        /// </summary>
        public static void RunSync(Func<Task> func)
        {
            Task.Run(func).GetAwaiter().GetResult();
        }

        public static T RunSync<T>(Func<Task<T>> func)
        {
            return Task.Run(func).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Starts the delegate on the calling thread without waiting for it; a fault is only
        /// logged.
        /// </summary>
        public static void FireAndForget(Func<Task> func)
        {
            try
            {
                func()?.ContinueWith(LogContinuationExceptions, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fire and forget task failed");
            }
        }

        /// <summary>
        /// Logs the fault of a finished task, which also marks it as observed.
        /// </summary>
        public static void LogContinuationExceptions(Task task)
        {
            if (task.IsFaulted)
            {
                Log.Error(task.Exception?.Flatten(), "Task faulted");
            }
        }

        public static void HandleUnobservedTaskExceptions()
        {
            TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        public static void CurrentDomainOnUnhandledException()
        {
            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        }

        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Log.Error(e.Exception, "Unobserved task exception");
            e.SetObserved();
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Fatal(e.ExceptionObject as Exception, "Unhandled exception, terminating: {IsTerminating}", e.IsTerminating);
        }
    }
}
