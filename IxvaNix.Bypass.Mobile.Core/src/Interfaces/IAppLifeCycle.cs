/*
 * Contract for reacting to app start, foreground and background transitions.
 */
using System.Runtime.CompilerServices;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces
{
    public interface IAppLifeCycle
    {
        void Start();
        void OnForeground();
        void OnBackground();
    }

}
