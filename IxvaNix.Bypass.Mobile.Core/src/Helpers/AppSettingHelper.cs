using System;
using System.Globalization;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Helpers
{
    /// <summary>
    /// Reads a setting's text as a typed value; a missing setting or text that does not parse
    /// gives null (or the given default).
    /// </summary>
    public static class AppSettingHelper
    {
        public static bool? AsBoolean(this AppSetting setting)
        {
            return bool.TryParse(setting?.Value, out var value) ? value : (bool?)null;
        }

        public static async Task<bool?> AsBoolean(this Task<AppSetting> setting)
        {
            return (await setting).AsBoolean();
        }

        public static async Task<T> AsEnum<T>(this Task<AppSetting> setting, T defaultValue) where T : struct, Enum
        {
            return Enum.TryParse((await setting)?.Value, out T value) ? value : defaultValue;
        }

        /// <summary>
        /// Gives UTC; a text without an offset counts as UTC, so "o"-formatted values round-trip.
        /// </summary>
        public static async Task<DateTime?> AsDateTime(this Task<AppSetting> setting)
        {
            return DateTime.TryParse((await setting)?.Value, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var value)
                ? value
                : (DateTime?)null;
        }
    }
}
