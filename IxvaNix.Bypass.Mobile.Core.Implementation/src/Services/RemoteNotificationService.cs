/*
 * Passes notification calls through to the platform implementation and skips subscription changes
 * while the device reports no connection.
 */
using System;
using Serilog;
using System.Threading.Tasks;
using Plugin.Connectivity;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class RemoteNotificationService : IRemoteNotificationService, IRemoteNotificationCoreService
    {
        private readonly IRemoteNotificationCoreService _remoteNotificationPlatformService;

        public RemoteNotificationService(IRemoteNotificationCoreService remoteNotificationPlatformService)
        {
            _remoteNotificationPlatformService = remoteNotificationPlatformService;
        }

        public string DeviceToken => _remoteNotificationPlatformService.DeviceToken;

        public void RegisterOnNotificationDelegate(CrossPlatformNotificationDelegate handler)
        {
            _remoteNotificationPlatformService.RegisterOnNotificationDelegate(handler);
        }

        /// <summary>
        /// Offline calls return without subscribing, and errors from the platform call reach the
        /// caller.
        /// </summary>
        public async Task Subscribe(string tag)
        {
            if (!CrossConnectivity.Current.IsConnected)
                return;

            await _remoteNotificationPlatformService.Subscribe(tag);
        }

        /// <summary>
        /// Unlike Subscribe, errors here are logged and swallowed, so callers never see a failure.
        /// </summary>
        public void UnsubscribeAll()
        {
            if (!CrossConnectivity.Current.IsConnected)
                return;

            try
            {
                _remoteNotificationPlatformService.UnsubscribeAll();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error unsubscribing from all tags");
            }
        }
    }
}
