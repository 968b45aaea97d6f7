/*
 * Gathers the user name, telematics provider, and assigned vehicle's device type and ID into one
 * shared string dictionary, which LoggingHelper passes to App Center as error properties. Current
 * creates a single instance lazily and then keeps returning it, so every caller reads and
 * refreshes the same Properties. Init refreshes only the parts its flags select and then rewrites
 * all four keys, so a part that was not refreshed keeps its earlier value, or null if it was never
 * fetched. Any failure during Init goes to Crashes.TrackError instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using Microsoft.AppCenter.Crashes;
using Serilog;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers
{
    public class AppCenterManager : IAppCenterManager
    {
        #region Private Properties

        /// <summary>
        /// Set only after a full Init run; an exception anywhere in Init leaves it false.
        /// </summary>
        bool _isInitialized = false;
        string UserName { get; set; }        
        string DeviceType { get; set; }
        string DeviceId { get; set; }
        string TelematicsProviderValue { get; set; }
        
        static IAppCenterManager _current;

        #endregion
        #region Public Accessors

        public static IAppCenterManager Current
        {
            get
            {
                return CreateInstance();
            }
        }

        public Dictionary<string, string> Properties { get; private set; } = new Dictionary<string, string>();
        
        #endregion

        public AppCenterManager() { }

        public async Task Init(bool refreshUser, bool refreshProvider, bool refreshDevice)
        {
            try
            {
                if (refreshUser)
                {
                    var cu = await FreshIOC.Container.Resolve<IAuthenticationService>().GetCurrentUser();
                    UserName = cu?.Username;
                }

                if (refreshProvider)
                {
                    await GetTelematicsProvider();
                }

                if (refreshDevice)
                {
                    await GetDeviceType();
                }

                await SetupDictionary();

                _isInitialized = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        async Task SetupDictionary()
        {
            // Indexer assignment adds or overwrites each key, so repeated Init calls never throw
            // on duplicate keys.
            Properties["Username"] = UserName;            
            Properties["DeviceType"] = DeviceType;
            Properties[AppConstants.Settings.DeviceId] = DeviceId;
            Properties["TelematicsProvider"] = TelematicsProviderValue;
        }
        
        static IAppCenterManager CreateInstance()
        {
            if (_current == null)
            {
                _current = new AppCenterManager();
            }

            return _current;
        }

        Task GetTelematicsProvider()
        {
            TelematicsProviderValue = FreshIOC.Container.Resolve<ITSPIntegrationService>()?.Provider.ToString();
            return Task.CompletedTask;
        }

        async Task GetDeviceType()
        {
            // If Resolve yields null, the ?? supplies a completed task with a null vehicle, so
            // both a missing service and an unassigned vehicle take the fallback branch below.
            var vehicle = await (FreshIOC.Container.Resolve<IVehicleService>()?.GetAssigned() ?? Task.FromResult<Models.Vehicle>(null));

            if (vehicle is null)
            {
                Log.Warning("Could not fetch device type because Vehicle is null.");
                DeviceType = Models.DeviceType.Unknown.ToString();
                // A fallback of "0" and Unknown keeps both keys present with non-null values when
                // no vehicle is assigned.
                DeviceId = "0";
                return;
            }
            
            DeviceType = vehicle.DeviceType.ToString();
            DeviceId = vehicle.DeviceId.ToString();
        }
    }
}
