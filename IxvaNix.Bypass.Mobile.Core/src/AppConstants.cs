namespace IxvaNix.Bypass.Mobile.Core
{
    public static class AppConstants
    {
        /// <summary>
        /// Names of global app settings and App Center properties, the alert category texts the
        /// backend sends in Alert and AlertTypeSync, and the keys of Alert.DynamicMetadata.
        /// </summary>
        public static class Settings
        {
            public const string Vin = "Vin";

            public const string DeviceId = "DeviceId";

            public const string DeviceType = "DeviceType";

            public const string UseByod = "UseByod";

            public const string AlertTypeCategorySite = "Site";

            public const string AlertTypeCategoryCongestion = "Congestion";

            public const string AlertTypeCategoryTollEntry = "TollEntry";

            public const string AlertTypeCategoryTollExit = "TollExit";

            public const string AlertTypeCategoryGeneric = "Generic";

            public const string AlertTypeCategoryUnknown = "Unknown";

            public const string AlertTypeCategoryWorkZone = "WorkZone";

            public const string AlertTypeCategoryDirectionLessWorkZone = "DirectionLessWorkZone";

            /// <summary>
            /// Marks a placeholder in an alert type's display text, as in "Limit #SpeedLimit MPH".
            /// </summary>
            public const string AlertUiDelimiter = "#";

            public const string AlertMetaDataRoadName = "RoadName";

            public const string AlertMetaDataDelay = "Delay";

            public const string AlertMetaDataCurrentSpeed = "CurrentSpeed";
        }
    }
}
