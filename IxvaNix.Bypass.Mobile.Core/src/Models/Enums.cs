using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.Runtime.Serialization;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public enum DeviceType
    {
        Transponder = 0,
        RFID = Transponder,
        MobileOnly = 1,
        Cellular = MobileOnly,
        Unknown = 2,
        NotCoreVehicle = Unknown,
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
        Unknown = 0,
        UpgradeRequired = 1,
        BelowMinimumRequired = UpgradeRequired,
        BelowMinRequired = UpgradeRequired,
        DeviceVersionCriticallyOutdated = UpgradeRequired,
        UpdateRequired = UpgradeRequired,
        UpgradeRecommended = 2,
        BelowMinimumRecommended = UpgradeRecommended,
        BelowMinRecommended = UpgradeRecommended,
        DeviceVersionOutdated = UpgradeRecommended,
        UpdateRecommended = UpgradeRecommended,
        Sufficient = 3,
        Success = Sufficient,
    }

    /// <summary>
    /// the workflow status of an alert
    /// </summary>
    public enum StatusType
    {
        Alert = 0,
        Unknown = Alert,
        Approaching = Alert,
        Decision = 1,
        Used = Decision,
        Bypass = Decision
    }

    /// <summary>
    /// Session state for a vehicle sign-in.
    /// </summary>
    public enum SessionStatusType
    {
        Unknown = 0,
        Available = 1,
        IsAvailable = Available,
        NoConflict = Available,
        InUse = 2,
        IsClaimedByOther = InUse,
        Claimed = 3,
        IsClaimedByMe = Claimed,
        InUseByThisDevice = Claimed,
        Rejected = 4,
        Error = 5
    };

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
        Unknown = None,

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
        Unspecified = 0,
        All = Unspecified,

        Motion = 1,
        MotionAlert = Motion,

        RealTimeIncident = 2,
        LiveAlert = RealTimeIncident
    }

    /// <summary>
    /// Which alerts a proximity fetch asks for; the numbers are those of AlertClassification.
    /// </summary>
    public enum AlertFilterClassification
    {
        Motion = AlertClassification.Motion,
        Realtime = AlertClassification.RealTimeIncident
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
        /// The feature as it stands when no admin setting forces it off.
        /// </summary>
        [EnumMember(Value = "Default")]
        Default = EnabledEnum,

        /// <summary>
        /// Enum DisabledEnum for "Disabled"
        /// </summary>
        [EnumMember(Value = "Disabled")]
        DisabledEnum = 2,

        /// <summary>
        /// Switched off by the admin for everyone.
        /// </summary>
        [EnumMember(Value = "Suppressed")]
        Suppressed = DisabledEnum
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
        /// Forced on by the admin; the user cannot turn it off.
        /// </summary>
        [EnumMember(Value = "Mandatory")]
        Mandatory = EnabledEnum,

        /// <summary>
        /// Enum DisabledEnum for "Disabled"
        /// </summary>
        [EnumMember(Value = "Disabled")]
        DisabledEnum = 2,

        /// <summary>
        /// Forced off by the admin; the user cannot turn it on.
        /// </summary>
        [EnumMember(Value = "Suppressed")]
        Suppressed = DisabledEnum,

        /// <summary>
        /// Enum UserPreferenceDefaultEnabledEnum for "UserPreferenceDefaultEnabled"
        /// </summary>
        [EnumMember(Value = "UserPreferenceDefaultEnabled")]
        UserPreferenceDefaultEnabledEnum = 3,

        /// <summary>
        /// Left to the user, on until the user picks; its JSON text must differ from the
        /// EnabledEnum text "Enabled".
        /// </summary>
        [EnumMember(Value = "UserPreferenceEnabled")]
        Enabled = UserPreferenceDefaultEnabledEnum,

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
        ICNOnly = None,
 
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
        Green = Bypass,
        Pullin = 1,
        Caution = Pullin,
        Pull_In = Pullin,
        FollowSigns = 2,
        Fail = FollowSigns,
        Pull_In_OSOW = FollowSigns,
        FollowTransponderDecison = 3,
        Tag = FollowTransponderDecison,
        Pass_By = FollowTransponderDecison,
        DisconnectedDevicePullin = 4,
        Tolerance = DisconnectedDevicePullin,
        Not_Allowed_To_Pull_In = DisconnectedDevicePullin,
        Acknowledged = 5,
        NonIxvaNix = 7,
        NoDecision = NonIxvaNix,
        NotAllowedToPullIn_WrongWayTag = NonIxvaNix,
        NotAvailableYet = 99,
        NoData = NotAvailableYet,
        DecisionEmpty = NotAvailableYet,
        Unknown = NotAvailableYet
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
        Advance = 0,
        Advanced = Advance,
        SiteEnter = Advance,
        WeighInMotion = 1,
        Wim = WeighInMotion,
        WIMEnter = WeighInMotion,
        InCabNotification = 2,
        Icn = InCabNotification,
        ICNEnter = InCabNotification,
        Compliance = 3,
        ComplianceEnter = Compliance,
        SiteExit = 4,
        WeighInMotionCancel = 5,
        Cancel = WeighInMotionCancel
    }

    /// <summary>
    /// The display mode currently in effect.
    /// </summary>
    public enum NighttimeMode
    {
        /// <summary>
        /// Enum Daytime for "Day"
        /// </summary>
        Daytime = 0,
        Disabled = Daytime,
        Off = Daytime,

        /// <summary>
        /// Enum Nighttime for "Night"
        /// </summary>
        Nighttime = 1,
        Enabled = Nighttime,
        On = Nighttime,

        /// <summary>
        /// No mode worked out yet; the app follows the sun.
        /// </summary>
        Automatic = 2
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
        AlwaysOff = Daytime,
        Off = Daytime,

        /// <summary>
        /// Enum Nighttime for "Night"
        /// </summary>
        Nighttime = 2,
        AlwaysOn = Nighttime,
        On = Nighttime
    }

    /// <summary>
    /// What to do with the partner app: nothing, bring it forward, or send it to the back.
    /// </summary>
    public enum ReturnToTspBehavior
    {
        None = 0,
        DoNothing = None,
 
        Launch = 1,
        LaunchTSP = Launch,

        MoveToBack = 2,
        BackgroundIxvaNix = MoveToBack,

        /// <summary>
        /// Hand back to the partner app only once driving mode is over.
        /// </summary>
        AfterDrivingMode = 3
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
        CircularFence = 1,
        Dynamic = CircularFence
    }

    /// <summary>
    /// Status shown for a station; its numbering differs from DecisionResult, so map by name, not
    /// by number.
    /// </summary>
    public enum WeighStationStatus
    {
        Approaching = 0,
        ApproachingStation = Approaching,
        Waiting = Approaching,
        NoData = Approaching,
        Pullin = 1,
        PullIn = Pullin,
        Bypass = 2,
        FollowSigns = 3,
        FollowRoadSigns = FollowSigns,
        Error = FollowSigns,
        OSOW = FollowSigns,
        FollowTransponder = 4,
        WeighingDueToTransponder = FollowTransponder,
        PassBy = FollowTransponder,
        DisconnectedDevicePullin = 5,
        WeighingDueToAFatalError = DisconnectedDevicePullin,
        NoDecision = DisconnectedDevicePullin,
        FollowNoConnection = DisconnectedDevicePullin,
        Closed = DisconnectedDevicePullin
    }
}
