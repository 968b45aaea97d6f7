/*
 * App version checks: fetch version data from a server, check this device's version, report the
 * current version, and read or store when the user was last notified.
 */
using System;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IAppVersionService
    {
        Task FetchFromServer();

        Task<AppVersionCheck> CheckDeviceVersion();

        Task<String> GetCurrentAppVersion();

        Task<DateTimeOffset> GetLastNotificationTimestamp();
        Task SetLastNotificationTimestampAsync(DateTimeOffset notificationTimestamp);
    }
}
