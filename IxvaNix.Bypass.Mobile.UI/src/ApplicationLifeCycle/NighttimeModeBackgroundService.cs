/*
 * Drives NighttimeModeService from a timer while the app is in the foreground. Start initializes
 * the service synchronously and then starts ticking. Backgrounding disposes the timer, and
 * foregrounding starts a fresh one without initializing again. Each tick calls SetTheme and logs
 * any failure, so one bad tick does not stop the ticks that follow.
 */
using System;
using System.Threading.Tasks;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Generic;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using Serilog;

namespace IxvaNix.Bypass.Mobile.UI.ApplicationLifeCycle
{
    public class NighttimeModeBackgroundService : FreshBasePageModel, IAppLifeCycle
    {
        private Timer _timer;
        private readonly INighttimeModeService _nighttimeModeService;
        private const int CheckInterval = 10000;

        public NighttimeModeBackgroundService(INighttimeModeService nighttimeModeService)
        {
            _nighttimeModeService = nighttimeModeService;
        }

        public void OnBackground()
        {
            StopTimer();
        }

        public void OnForeground()
        {
            StartTimer();
        }

        public void Start()
        {
            // Blocks until the setting and the stored sunrise and sunset times are loaded, so the
            // first tick derives its mode from them.
            AsyncHelper.RunSync(_nighttimeModeService.Initialize);

            StartTimer();
        }

        private async Task OnTick(object state)
        {
            try
            {
                await _nighttimeModeService.SetTheme();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error setting theme");
            }
        }

        private void StartTimer()
        {
            // Disposing first keeps at most one timer alive across repeated starts.
            StopTimer();

            _timer = new Timer(OnTick, null, 1000, CheckInterval);
        }

        private void StopTimer()
        {
            if (_timer == null) return;

            _timer.Dispose();
            _timer = null;
        }
    }
}
