using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.Runtime.Serialization;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public enum DeviceType
    {
        Transponder,
        MobileOnly,
        Unknown,
    }

    /// <summary>
    /// The alert priority. This directly determines what order alerts appear in in the user interface, as well as odering which
    /// alert should be display when there is more then one ongoing.
    /// </summary>
    public enum AlertPriority
    {
        /// <summary>
        /// Each member's numeric value sets its display order, so renumbering one reorders the
        /// alerts on screen.
        /// </summary>
        None = 0,

        /// <summary>
        /// Alert triggered by the entrance geofence of a site.
        /// </summary>
        Site = 1,

        /// <summary>
        /// Default alert priority value
        /// </summary>
        DefaultAlert = 100000,
    }

    /// <summary>
    /// App version is check if it is sufficient, upgrade optional, or upgrade required.
    /// </summary>
    public enum AppVersionCheck
    {
        Unknown,
        UpgradeRequired,
        UpgradeRecommended,
        Sufficient,
    }

    /// <summary>
    /// the workflow status of an alert
    /// </summary>
    public enum StatusType { Alert, Decision }

    /// <summary>
    /// Session state for a vehicle sign-in.
    /// </summary>
    public enum SessionStatusType { Unknown, Available, InUse, Claimed, Rejected };

    /// <summary>
    /// An alert's priority level with regards to what needs to be prioritized in the user interface and by the mobile OS. Alert priority levels include:
    /// • None: Undefined.
    /// • Low: The alert does not take precedence over other alerts. Only the title will be rendered.
    /// • Medium: The alert takes precedence over alerts with a Low priority, but not over Medium and higher alerts. Title and message will be rendered.
    /// • High: Only higher priority alerts take precedence over this alert. A notification sound will be rendered, the title and message will be rendered.
    /// • Critical: No alert takes precedence over this alert. The screen will cover all other screens, a notification sound will be rendered, the title and message will be rendered.
    /// </summary>
    public enum Priority
    {
        /// <summary>
        /// Members are spaced by 100, which leaves room for new levels between existing ones
        /// without renumbering; Site sits far above Critical.
        /// </summary>
        None = 0,

        /// <summary>
        /// The alert does not take precedence over other alerts. Only the title will be rendered.
        /// </summary>
        Low = 100,

        /// <summary>
        /// The alert takes precedence over alerts with a Low priority, but not over Medium and higher alerts. Title and message will be rendered.
        /// </summary>
        Medium = 200,

        /// <summary>
        /// Only higher priority alerts take precedence over this alert. A notification sound will be rendered, the title and message will be rendered.
        /// </summary>
        High = 300,

        /// <summary>
        /// No alert takes precedence over this alert. The screen will cover all other screens, a notification sound will be rendered, the title and message will be rendered.
        /// </summary>
        Critical = 400,

        /// <summary>
        /// Site event value
        /// </summary>
        Site = 100000,
    }

    /// <summary>
    /// Kind of event that raised an alert.
    /// </summary>
    public enum AlertClassification
    {
        Unspecified,

        Motion,

        RealTimeIncident
    }

    /// <summary>
    /// Serialized as the EnumMember text, so renaming a member does not change the JSON, but
    /// changing a Value string does.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AlertFeatureStatus
    {
        [EnumMember(Value = "Enabled")]
        EnabledEnum = 1,

        /// <summary>
        /// Enum DisabledEnum for "Disabled"
        /// </summary>
        [EnumMember(Value = "Disabled")]
        DisabledEnum = 2
    }

    /// <summary>
    /// Serialized as the EnumMember text; the UserPreference values give the default that applies
    /// until the user picks a setting.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AlertSettingStatus
    {
        /// <summary>
        /// Enum EnabledEnum for "Enabled"
        /// </summary>
        [EnumMember(Value = "Enabled")]
        EnabledEnum = 1,

        /// <summary>
        /// Enum DisabledEnum for "Disabled"
        /// </summary>
        [EnumMember(Value = "Disabled")]
        DisabledEnum = 2,

        /// <summary>
        /// Enum UserPreferenceDefaultEnabledEnum for "UserPreferenceDefaultEnabled"
        /// </summary>
        [EnumMember(Value = "UserPreferenceDefaultEnabled")]
        UserPreferenceDefaultEnabledEnum = 3,

        /// <summary>
        /// Enum UserPreferenceDefaultDisabledEnum for "UserPreferenceDefaultDisabled"
        /// </summary>
        [EnumMember(Value = "UserPreferenceDefaultDisabled")]
        UserPreferenceDefaultDisabledEnum = 4
    }

    /// <summary>
    /// Its numbers start at Mainline = 0, not None, so a default value reads as Mainline.
    /// </summary>
    public enum ComplianceType
    {
        /// <summary>
        /// Enum Mainline for "Mainline"
        /// </summary>
        Mainline = 0,

        /// <summary>
        /// Enum None for "None"
        /// </summary>  
        None = 1,
 
        /// <summary>
        /// Enum Weighstation for "Weighstation"
        /// </summary>  
        Weighstation = 2
    }

    /// <summary>
    /// Values are fixed integers with gaps (5, 6 and 8 through 98 unused), so stored or transmitted
    /// numbers must keep their meaning; add new values in the gaps rather than renumbering.
    /// </summary>
    public enum DecisionResult {
        Bypass = 0,
        Pullin = 1,
        FollowSigns = 2,
        FollowTransponderDecison = 3,
        DisconnectedDevicePullin = 4,
        NonIxvaNix = 7,
        NotAvailableYet = 99
    }

    /// <summary>
    /// Sixteen compass points in 22.5 degree steps, clockwise from N = 0; for example a heading of
    /// 90 degrees is 90 / 22.5 = 4, which is E.
    /// </summary>
    public enum DirectionOfTravel
    {
        N = 0,
        NNE = 1,
        NE = 2,
        ENE = 3,
        E = 4,
        ESE = 5,
        SE = 6,
        SSE = 7,
        S = 8,
        SSW = 9,
        SW = 10,
        WSW = 11,
        W = 12,
        WNW = 13,
        NW = 14,
        NNW = 15
    }

    /// <summary>
    /// Kind of geolocation event.
    /// </summary>
    public enum GeolocationEventType
    {
        Advance,
        WeighInMotion,
        InCabNotification,
        Compliance,
        SiteExit,
        WeighInMotionCancel
    }

    /// <summary>
    /// The display mode currently in effect.
    /// </summary>
    public enum NighttimeMode
    {
        /// <summary>
        /// Enum Daytime for "Day"
        /// </summary>
        Daytime,

        /// <summary>
        /// Enum Nighttime for "Night"
        /// </summary>
        Nighttime
    }

    /// <summary>
    /// The user's choice; Automatic leaves the choice of day or night to the app.
    /// </summary>
    public enum NighttimeModeSetting
    {
        /// <summary>
        /// Enum Automatic for "Automatic"
        /// </summary>
        Automatic = 0,

        /// <summary>
        /// Enum Daytime for "Day"
        /// </summary>
        Daytime = 1,

        /// <summary>
        /// Enum Nighttime for "Night"
        /// </summary>
        Nighttime = 2
    }

    /// <summary>
    /// What to do with the partner app: nothing, bring it forward, or send it to the back.
    /// </summary>
    public enum ReturnToTspBehavior
    {
        None = 0,
 
        Launch = 1,

        MoveToBack = 2
    }

    /// <summary>
    /// Represents the type of site exit geofence configured for a site
    /// </summary>
    public enum SiteExitType
    {
        /// <summary>
        /// Enum SinglePoint for "SinglePoint"
        /// Signifies that this site has a singlepoint exit geofence configured where
        /// only the Exit Location is used for the geofence
        /// </summary>
        SinglePoint = 0,

        /// <summary>
        /// Enum CircularFence for "CircularFence"
        /// Signifies that this site has a circular exit geofence configured
        /// where Exit Location is considered the center of the geofence and
        /// Any POI in the "Enter POI" bucket is a part of the exit geofence
        /// </summary>
        CircularFence = 1
    }

    /// <summary>
    /// Status shown for a station; its numbering differs from DecisionResult, so map by name, not
    /// by number.
    /// </summary>
    public enum WeighStationStatus
    {
        Approaching = 0,
        Pullin,
        Bypass,
        FollowSigns,
        FollowTransponder,
        DisconnectedDevicePullin
    }
}
