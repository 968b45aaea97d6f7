/*
 * Extension methods that write and read typed Intent extras under fixed string keys, plus two
 * helpers that flatten all extras into a dictionary or one text line for diagnostics. Enums travel
 * as ints, so a missing extra reads back as the enum member with value 0.
 */
using Android.App;
using Android.Content;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using System.Collections.Generic;
using System.Linq;

namespace IxvaNix.Bypass.Mobile.Droid.Extensions
{
    public static class IntentExtensions
    {
        public static void PutOpenCabEvent(this Intent intent, OpenCabEvent openCabEvent)
        {
            intent.PutExtra("OpenCabEvent", (int)openCabEvent);
        }

        public static OpenCabEvent GetOpenCabEvent(this Intent intent)
        {
            // A missing extra gives (int)default, which is 0, so the result is the OpenCabEvent
            // member with value 0.
            return (OpenCabEvent)intent.GetIntExtra("OpenCabEvent", (int)default);
        }

        public static void PutOpenCabPackageId(this Intent intent, string packageId)
        {
            intent.PutExtra("OpenCabPackageId", packageId);
        }

        public static string GetOpenCabPackageId(this Intent intent)
        {
            return intent.GetStringExtra("OpenCabPackageId");
        }

        public static void PutVin(this Intent intent, string vin)
        {
            intent.PutExtra("VIN", vin);
        }

        public static string GetVin(this Intent intent)
        {
            // Removes every double quote, then outer whitespace, so a stored "\" ABC123 \"" reads
            // back as ABC123; a missing extra stays null.
            return intent.GetStringExtra("VIN")?.Replace("\"", "")?.Trim();
        }

        public static void PutIntegrationPartner(this Intent intent, TelematicsProvider telematicsProvider)
        {
            intent.PutExtra("IntegrationPartner", (int)telematicsProvider);
        }

        /// <summary>
        /// The key parameter lets a caller read the partner from an extra stored under another
        /// name; a missing extra gives the member with value 0.
        /// </summary>
        public static TelematicsProvider GetIntegrationPartner(this Intent intent, string extraKey = "IntegrationPartner")
        {
            return (TelematicsProvider)intent.GetIntExtra(extraKey, (int)default);
        }

        public static void PutNotificationId(this Intent intent, int id)
        {
            intent.PutExtra("NotificationId", id);
        }

        public static int GetNotificationId(this Intent intent)
        {
            // Returns -1 when no id was stored, which tells an absent id apart from a real id of
            // 0.
            return intent.GetIntExtra("NotificationId", -1);
        }

        public static PendingIntent GetPendingIntent(this Intent intent)
        {
            // Gives null when there are no extras or when the stored value is not a PendingIntent.
            return intent.Extras?.Get("PendingIntent") as PendingIntent;
        }

        public static Dictionary<string, string> ExtrasToDictionary(this Intent intent)
        {
            var notificationData = new Dictionary<string, string>();
            if (intent.Data != null)
            {
                notificationData["Intent_Data"] = intent.Data.ToString();
            }

            if (intent.Action != null)
            {
                notificationData["Intent_Action"] = intent.Action;
            }

            // With no extras an empty array is used, so the loop does not run and only the data
            // and action entries, if any, are returned.
            var extrasKeys = intent.Extras?.KeySet() ?? new string[0];

            for (int i = 0; i < extrasKeys.Count; i++)
            {
                string key = extrasKeys.ElementAt(i);
                // A missing value becomes the text "null", so every key still gets an entry.
                var value = intent.Extras?.Get(key) ?? "null";

                // A PendingIntent is split into four fixed keys instead of its key name, so a
                // second PendingIntent extra overwrites the first one's entries.
                if (value is PendingIntent pi)
                {
                    notificationData["Intent_PendingIntentCreatorUid"] = pi.CreatorUid.ToString();
                    notificationData["Intent_PendingIntentIsActivity"] = pi.IsActivity.ToString();
                    notificationData["Intent_PendingIntentIsBroadcast"] = pi.IsBroadcast.ToString();
                    notificationData["Intent_PendingIntentCreatorPackage"] = pi.CreatorPackage;
                }
                else
                {
                    notificationData["Intent_" + key.Truncate(35, "…")] = value.ToString();
                }
            }

            return notificationData;
        }

        public static string ExtrasToString(this Intent intent)
        {
            var extrasKeys = intent.Extras?.KeySet() ?? new string[0];
            var sb = new Java.Lang.StringBuilder();
            sb.Append("{");
            for (int i = 0; i < extrasKeys.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }
                string key = extrasKeys.ElementAt(i);
                var value = intent.Extras?.Get(key) ?? "null";
                // Each entry shows the key, the value's runtime type name and the value, so two
                // extras read like {key1(Type): value1, key2(Type): value2}.
                sb.Append($"{key}({value.GetType().Name}): {value}");
            }
            sb.Append("}");
            return sb.ToString();
        }
    }
}
