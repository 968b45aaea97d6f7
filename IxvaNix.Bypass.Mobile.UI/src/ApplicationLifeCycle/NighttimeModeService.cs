/*
 * Chooses the app's light or dark theme from a user setting and, in automatic mode, from sunrise
 * and sunset at the device location. Initialize loads the cached setting and the stored sunrise
 * and sunset times, then applies a theme without touching location. Later SetTheme calls refresh
 * the times from the device location at most once per ten minutes and persist them. GetDerivedMode
 * turns the setting and times into On or Off. The theme is applied and saved as NighttimeModeValue
 * only when that mode changes, and the setting, mode and times sit in fields shared by all calls.
 */
using System;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using Serilog;
using Xamarin.Essentials;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.UI.Helpers;

namespace IxvaNix.Bypass.Mobile.UI.ApplicationLifeCycle
{
    public class NighttimeModeService : INighttimeModeService
    {
        /// <summary>
        /// Cached setting. It is null until GetSetting or SaveSetting fills it, after which
        /// GetSetting no longer reads storage.
        /// </summary>
        private NighttimeModeSetting? _currentSetting;
        /// <summary>
        /// Last applied mode. Null forces the next SetTheme to apply and save the theme.
        /// </summary>
        private NighttimeMode? _currentMode;

        private const int _calculationFrequencyMinutes = 10;

        private readonly TimeSpan _calculationFrequency = TimeSpan.FromMinutes(_calculationFrequencyMinutes);

        private IAppSettingsService _settingsService;
        private IPermissionsUIService _permissionsUIService;

        /// <summary>
        /// MinValue makes the first FetchValues call fetch at once.
        /// </summary>
        private DateTime _lastCalculation = DateTime.MinValue;

        /// <summary>
        /// Defaults used until stored or fetched times replace them.
        /// </summary>
        private TimeSpan _lastKnownSunriseTime = new TimeSpan(6, 30, 0);

        private TimeSpan _lastKnownSunsetTime = new TimeSpan(19, 05, 0);

        public NighttimeModeService(IAppSettingsService settingsService,
            IPermissionsUIService permissionsUIService)
        {
            _settingsService = settingsService;
            _permissionsUIService = permissionsUIService;
        }

        public async Task<NighttimeModeSetting> GetSetting()
        {
            if (!_currentSetting.HasValue)
            {
                var setting = NighttimeModeSetting.Automatic;
                
                try
                {
                    var appSetting =  await _settingsService.GetGlobalSetting("NighttimeMode");

                    // A missing value, or a name that is not a NighttimeModeSetting, falls back to
                    // Automatic.
                    if (appSetting?.Value == null || !Enum.TryParse(appSetting.Value, out setting ))
                    {
                        setting = NighttimeModeSetting.Automatic;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error getting NighttimeModeSetting");
                    _currentSetting = NighttimeModeSetting.Automatic;
                }
                
                _currentSetting = setting;
            }

            return _currentSetting.Value;
        }
        
        public async Task Initialize()
        {
            _currentMode = null;

            try
            {
                await GetSetting();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting NighttimeModeSetting");
            }

            try
            {
                var sunriseSetting = await _settingsService.GetGlobalSetting("LastKnownSunrise");
                if (sunriseSetting?.Value != null)
                {
                    // TryParse writes its out argument even on failure, so an unparsable stored
                    // value leaves the field at TimeSpan.Zero rather than at the default.
                    TimeSpan.TryParse(sunriseSetting.Value, out _lastKnownSunriseTime);
                }

                var sunsetSetting = await _settingsService.GetGlobalSetting("LastKnownSunset");
                if (sunsetSetting?.Value != null)
                {
                    TimeSpan.TryParse(sunsetSetting.Value, out _lastKnownSunsetTime);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting sunrise / sunset settings");
            }

            // Passing false skips the location fetch, so start-up applies a theme from the stored
            // or default times alone.
            await SetTheme(false);
        }

        public async Task SaveSetting(NighttimeModeSetting setting)
        {
            try
            {
                await _settingsService.SaveGlobalSetting("NighttimeMode", setting.ToString());
                // The cache changes only after the save succeeds; a failed save keeps the old
                // setting.
                _currentSetting = setting;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error saving NighttimeModeSetting");
            }
        }

        public Task SetTheme()
        {
            return SetTheme(true);
        }

        private async Task SetTheme(bool fetchValues)
        {
            if (fetchValues)
            {
                await FetchValues();
            }

            var newMode = GetDerivedMode();

            // Comparing against the last applied mode keeps repeated ticks from saving and
            // applying the same theme again.
            if (_currentMode != newMode)
            {
                await _settingsService.SaveGlobalSetting("NighttimeModeValue", newMode.ToString());
                _currentMode = newMode;
                ThemeHelper.SetTheme(_currentMode.ToString());
            }
        }

        private async Task FetchValues()
        {
            if (DateTime.Now - _lastCalculation > _calculationFrequency)
            {
                // The time is stamped before the fetch, so a denied permission or a failed
                // location lookup still waits the full interval before the next try.
                _lastCalculation = DateTime.Now;

                // Fetch the current location
                Location location = null;
                bool hasLocationPermission =
                    await _permissionsUIService.IsPermissionGranted(PPPermissions.GPSLocationTypes);
                
                if (hasLocationPermission)
                {
                    try
                    {
                        location = await Xamarin.Essentials.Geolocation.GetLocationAsync();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error getting location");
                    }
                }

                if (location != null)
                {
                    // sunsetTask runs GetSunrise and sunriseTask runs GetSunset. Each result below
                    // is read from the task that computes it, so the sunrise field receives the
                    // sunrise value.
                    var sunriseTask = Task.Run(() => SunriseSunsetHelper.GetSunset(location.Latitude, location.Longitude));
                    var sunsetTask = Task.Run(() => SunriseSunsetHelper.GetSunrise(location.Latitude, location.Longitude));

                    var sunrise = await sunsetTask;
                    // A null result keeps the previous time. A failed save is only logged, and the
                    // in-memory time is already updated.
                    if (sunrise.HasValue)
                    {
                        _lastKnownSunriseTime = sunrise.Value;
                        try
                        {
                            await _settingsService.SaveGlobalSetting("LastKnownSunrise",
                                _lastKnownSunriseTime.ToString());
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Error saving sunrise setting");
                        }
                    }

                    var sunset = await sunriseTask;
                    if (sunset.HasValue)
                    {
                        _lastKnownSunsetTime = sunset.Value;
                        try
                        {
                            await _settingsService.SaveGlobalSetting("LastKnownSunset",
                                _lastKnownSunsetTime.ToString());
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Error saving sunset setting");
                        }
                    }
                }
            }
        }

        private NighttimeMode GetDerivedMode()
        {
            switch (_currentSetting)
            {
                case null:
                case NighttimeModeSetting.Automatic:
                    var now = DateTime.Now.TimeOfDay;

                    // Night is before sunrise or after sunset. With 06:30 and 19:05, the mode is
                    // On at 22:00 or 05:00 and Off at 12:00. At exactly 19:05 it is still Off
                    // because the comparison is strict.
                    if (now < _lastKnownSunriseTime || now > _lastKnownSunsetTime)
                    {
                        return NighttimeMode.On;
                    }

                    return NighttimeMode.Off;

                case NighttimeModeSetting.AlwaysOn:
                    return NighttimeMode.On;

                case NighttimeModeSetting.AlwaysOff:
                    return NighttimeMode.Off;
            }

            // Reached only by a setting value outside the three named cases.
            return NighttimeMode.Off;
        }
    }
}
