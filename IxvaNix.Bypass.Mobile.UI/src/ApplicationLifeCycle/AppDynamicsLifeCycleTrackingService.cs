/*
 * Satisfies the app life-cycle interface with empty handlers, so start, background and foreground
 * do nothing here.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces;

namespace IxvaNix.Bypass.Mobile.UI.ApplicationLifeCycle
{
    public class AppDynamicsLifeCycleTrackingService : IAppLifeCycle
    {
        public void OnBackground() {
        }

        public void OnForeground() {
        }

        public void Start() {
        }
    }
}
