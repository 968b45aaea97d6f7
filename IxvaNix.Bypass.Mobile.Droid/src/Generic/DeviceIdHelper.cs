using System;
using Xamarin.Essentials;

namespace IxvaNix.Bypass.Mobile.Droid.Generic
{
    public static class DeviceIdHelper
    {
        private const string DeviceIdKey = "UniqueDeviceIdentifier";

        /// <summary>
        /// Made once and kept in Preferences, so it stays the same until the app data is cleared.
        /// </summary>
        public static string GetUniqueDeviceIdentifier()
        {
            var deviceId = Preferences.Get(DeviceIdKey, null);
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = Guid.NewGuid().ToString();
                Preferences.Set(DeviceIdKey, deviceId);
            }

            return deviceId;
        }
    }
}
