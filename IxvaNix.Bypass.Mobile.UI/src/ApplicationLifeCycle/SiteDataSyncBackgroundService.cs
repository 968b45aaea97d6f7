/*
 * Runs an offline sync of site data from a repeating timer while the app is in the foreground.
 * Start replaces any existing timer with one using due time 1000 and period 100000. OnForeground
 * calls Start, and OnBackground disposes the timer. A running flag skips a tick that starts while
 * an earlier sync is still in progress, and a tick syncs only when a connection is reported.
 */
using System;
using System.Threading.Tasks;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Generic;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using Plugin.Connectivity;
using Serilog;

namespace IxvaNix.Bypass.Mobile.UI.ApplicationLifeCycle
{
    public class SiteDataSyncBackgroundService : FreshBasePageModel, IAppLifeCycle
    {
        protected IOfflineSyncManager<SiteSync> _siteDataSyncService;
        private Timer _timer;
        private bool _running;
        private ICoreServices _coreServices;

        public SiteDataSyncBackgroundService(ICoreServices coreServices, IOfflineSyncManager<SiteSync> siteDataSyncService)
        {
            _siteDataSyncService = siteDataSyncService;
            _coreServices = coreServices;
        }

        public void Start()
        {
            // The flag is cleared here as well, so a restart is not blocked by a flag left set by
            // the previous timer's tick.
            _running = false;
            _timer?.Dispose();
            _timer = null;
            _timer = new Timer(OnTick, null, 1000 , 100000);
        }

        public void OnBackground()
        {
            if (_timer == null) return;
            _timer.Dispose();
            _timer = null;
        }

        public void OnForeground()
        {
            Start();
        }

        

        private async Task OnTick(object state)
        {
            if (_running) return;
            _running = true;
            
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        await _siteDataSyncService.SyncAsync();
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error syncing site data");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error syncing site data");
            }
            
            // The flag is reset after both catches, so a failed sync does not block later ticks.
            _running = false;
        }
    }
}
