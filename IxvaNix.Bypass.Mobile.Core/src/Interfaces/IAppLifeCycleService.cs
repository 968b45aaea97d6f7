/*
 * Receives app start, foreground and background calls and exposes events of the same meanings for
 * other code to subscribe to.
 */
using System.Runtime.CompilerServices;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces
{
    public interface IAppLifeCycleService
    {
        event LifecycleEvent OnStarted;
        event LifecycleEvent OnForegrounded;
        event LifecycleEvent OnBackgrounded;
        void Start();
        void OnForeground();
        void OnBackground();

        public delegate void LifecycleEvent();
    }
}
