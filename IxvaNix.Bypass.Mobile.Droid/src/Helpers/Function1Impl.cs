/*
 * Adapts a .NET Action<T> to Kotlin's one-argument function interface so Java or Kotlin code can
 * call back into managed code. Invoke casts the Java argument to T, runs the stored action if one
 * was given, and always returns null.
 */
using Android.Runtime;
using Java.Lang;
using Kotlin.Jvm.Functions;
using System;
using IDisposable =System.IDisposable;

namespace IxvaNix.Bypass.Mobile.Droid.Helpers
{
    internal class Function1Impl<T> : Java.Lang.Object, IFunction1, Kotlin.IFunction, IJavaObject, IDisposable, Java.Interop.IJavaPeerable where T : Java.Lang.Object
    {
        private readonly Action<T> OnInvoked;

        public Function1Impl(Action<T> onInvoked)
        {
            OnInvoked = onInvoked;
        }

        public Java.Lang.Object Invoke(Java.Lang.Object objParameter)
        {
            // A wrong argument type, or an exception thrown by the action, reaches the caller.
            var parameter = (T)objParameter;
            OnInvoked?.Invoke(parameter);

            return null;
        }
    }
}
