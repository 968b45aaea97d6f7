/*
 * Asks the NTP service for network time from a repeating timer while the app is in the foreground.
 * Start and OnForeground create a timer with due time 1000 and period 2700000, and OnBackground
 * disposes it. A tick works only when a connection is reported. Errors from the connectivity check
 * or from the NTP call are logged rather than thrown.
 */
using System;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Generic;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using Plugin.Connectivity;
using Serilog;

namespace IxvaNix.Bypass.Mobile.UI.ApplicationLifeCycle
{
    public class NtpTimeSyncBackgroundService : IAppLifeCycle
    {
        private Timer _timer;
        private INtpService _ntpService;
        
        public NtpTimeSyncBackgroundService(INtpService ntpService)
        {
            _ntpService = ntpService;
        }
        
        public void Start()
        {
            _timer = new Timer(OnTick, null, 1000 , 2700000);
        }

        public void OnForeground()
        {
            Start();
        }

        public void OnBackground()
        {
            if (_timer == null) return;
            _timer.Dispose();
            _timer = null;
        }

        private async Task OnTick(object state)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // The inner catch logs failures from the NTP service, and the outer one covers
                    // the connectivity lookup.
                    try
                    {
                        await _ntpService.GetNtpTime(true, DateTimeOffset.Now);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error getting NTP time");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error getting NTP time");
            }
        }
    }
}
