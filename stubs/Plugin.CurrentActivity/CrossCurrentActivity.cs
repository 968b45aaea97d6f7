// Stands in for Plugin.CurrentActivity: CrossCurrentActivity.Current. Its members take the
// Android platform's Activity and Bundle, so they come with the reference to stubs/Android.
using System;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
    }

    public static class CrossCurrentActivity
    {
        static readonly Lazy<ICurrentActivity> Implementation = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

        public static ICurrentActivity Current => Implementation.Value;

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
        }
    }
}
