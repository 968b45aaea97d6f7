/*
 * Classifies the running app's version against a minimum-required and a minimum-recommended
 * version, returning Unknown, BelowMinimumRequired, BelowMinimumRecommended or Success.
 * FetchFromServer gets the minimums from the repository, keeps them in memory and also stores them
 * as global settings. Otherwise CheckDeviceVersion loads them from those settings once and reuses
 * them. Version strings are cut to four dot-separated parts, parsed into four integers and
 * compared part by part. A last-notification timestamp is also stored and read back as a global
 * setting.
 */
namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    using Serilog;
    using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
    using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
    using IxvaNix.Bypass.Mobile.Core.Models;
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Version.Plugin;

    public class AppVersionService : IAppVersionService
    {
        protected IMinAppVersionRepository _repo;
        protected IAppSettingsService _appSettingsService;
        /// <summary>
        /// Null until loaded, and once set it is not re-read from settings, only replaced by
        /// FetchFromServer.
        /// </summary>
        protected AppVersionSupport _appVersionSupport;

        public AppVersionService(IMinAppVersionRepository repo, IAppSettingsService appSettingsService)
        {
            _repo = repo;
            _appSettingsService = appSettingsService;
        }

        public virtual async Task<AppVersionCheck> CheckDeviceVersion()
        {
            //load app version support if not set
            if (_appVersionSupport == null)
            {
                try
                {
                    var minReqSetting = await _appSettingsService.GetGlobalSetting("MinimumRequiredVersionSetting");
                    var minReq = minReqSetting?.Value;
                    var minRecSetting = await _appSettingsService.GetGlobalSetting("MinimumRecommendedVersionSetting");
                    var minRec = minRecSetting?.Value;
                    // Missing settings still produce an object, and its null minimums are skipped
                    // by the comparison below.
                    _appVersionSupport = new AppVersionSupport() { MinimumRecommended = minRec, MinimumRequired = minReq };
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error loading min app version setting");
                }
            }
            if (_appVersionSupport == null)
            {
                return AppVersionCheck.Unknown;
            }

            var appVersion = await GetCurrentAppVersion();

            //only checking first 4 values
            appVersion = string.Join(".", appVersion.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Take(4));

            int[] appValues = GetVersionValues(appVersion);
            int[] minRecValues = GetVersionValues(_appVersionSupport.MinimumRecommended);
            int[] minReqValues = GetVersionValues(_appVersionSupport.MinimumRequired);

            //compare values
            if (appValues == null)
            {
                return AppVersionCheck.Unknown;
            }
            // The required minimum is checked first, so an app below both minimums reports
            // BelowMinimumRequired.
            if (minReqValues != null && !RunCheck(appValues, minReqValues))
            {
                return AppVersionCheck.BelowMinimumRequired;
            }
            if (minRecValues != null && !RunCheck(appValues, minRecValues))
            {
                return AppVersionCheck.BelowMinimumRecommended;
            }
            return AppVersionCheck.Success;
        }

        public virtual async Task FetchFromServer()
        {
            // The in-memory value is replaced before saving, so a failed save still leaves
            // CheckDeviceVersion using the fetched minimums.
            _appVersionSupport = await _repo.Get();
            try
            {
                await _appSettingsService.SaveGlobalSetting("MinimumRequiredVersionSetting", _appVersionSupport.MinimumRequired);
                await _appSettingsService.SaveGlobalSetting("MinimumRecommendedVersionSetting", _appVersionSupport.MinimumRecommended);
            }
            catch(Exception e)
            {
                Log.Error(e, "Error saving min app version setting");
            }
        }

        public Task<string> GetCurrentAppVersion()
        {
            return Task.Run(() =>
            {
                var appVer = CrossVersion.Current.Version;
                return FormatVersion(appVer);
            });
        }

        public async Task<DateTimeOffset> GetLastNotificationTimestamp()
        {
            DateTimeOffset val = DateTimeOffset.MinValue;
            var setting = await _appSettingsService.GetGlobalSetting("LastMinSupportedNotificationSetting");
            // A missing or unparsable setting makes TryParse leave DateTimeOffset.MinValue as the
            // result.
            DateTimeOffset.TryParse(setting?.Value, out val);
            return val;
        }

        public async Task SetLastNotificationTimestampAsync(DateTimeOffset notificationTimestamp)
        {
            try
            {
                // Written with the default ToString format, which DateTimeOffset.TryParse in
                // GetLastNotificationTimestamp reads back.
                await _appSettingsService.SaveGlobalSetting("LastMinSupportedNotificationSetting", notificationTimestamp.ToString());
            }
            catch (Exception e)
            {
                Log.Error(e, "Error saving last notification timestamp");
            }
        }

        // Handles platforms that duplicate the version number
        private string FormatVersion(string version)
        {
            var returnVersion = version;

            if (!string.IsNullOrEmpty(version) && version.Length > 1 && version.Length % 2 > 0)
            {
                bool valuesMatch = true;

                for (int i = 0; i < version.Length / 2; i++)
                {
                    valuesMatch = version[i] == version[i + version.Length / 2 + 1];

                    if (!valuesMatch)
                    {
                        break;
                    }
                }

                if (valuesMatch)
                {
                    returnVersion = version.Substring(0, version.Length / 2);
                }
            }

            return returnVersion;
        }

        private int[] GetVersionValues(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return null;
            }

            var m = Regex.Match(version, @"^(\d+)\.(\d+)(\.(\d+))?(\.(\d+))?$");
            if (m.Success)
            {
                var values = new int[4] { 0, 0, 0, 0 };
                values[0] = int.Parse(m.Groups[1].Value);
                values[1] = int.Parse(m.Groups[2].Value);
                values[2] = 0;
                values[3] = 0;
                // This pattern always yields seven groups, so both checks pass. An absent optional
                // part has an empty value, so TryParse fails and writes 0; for example, "2.5"
                // gives [2,5,0,0].
                if (m.Groups.Count > 3)
                {
                    int.TryParse(m.Groups[4].Value, out values[2]);
                }
                if (m.Groups.Count > 5)
                {
                    int.TryParse(m.Groups[6].Value, out values[3]);
                }
                return values;
            }
            return null;
        }

        private bool RunCheck(int[] current, int[] target)
        {
            // Parts are compared from most to least significant, and the first unequal part
            // decides. For example, [1,4,0,0] against [1,3,9,9] returns true at index 1, and equal
            // versions fall through to true.
            for (int i = 0; i < 4; i++)
            {
                if (current[i] < target[i])
                {
                    return false;
                }
                else if (current[i] > target[i])
                {
                    return true;
                }
            }
            return true;
        }
    }
}
