// Stands in for the vendor backend: the seed data it serves and the JSON shapes it answers with.
// Each DTO mirrors an app model in IxvaNix.Bypass.Mobile.Core/src/Models (named in its comment);
// property names are the ones the app's Newtonsoft settings expect, enums go out as numbers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Backend
{
    // Enum numbers as in Core Models/Enums.cs and Models/Enums/TelematicsProvider.cs.
    public enum DeviceType { Transponder = 0, MobileOnly = 1, Unknown = 2 }
    public enum Priority { None = 0, Low = 100, Medium = 200, High = 300, Critical = 400, Site = 100000 }
    public enum AlertClassification { Unspecified = 0, Motion = 1, RealTimeIncident = 2 }
    public enum ComplianceType { Mainline = 0, None = 1, Weighstation = 2 }
    public enum DecisionResult { Bypass = 0, Pullin = 1, FollowSigns = 2, FollowTransponderDecison = 3, DisconnectedDevicePullin = 4, NonIxvaNix = 7, NotAvailableYet = 99 }
    public enum DirectionOfTravel { N, NNE, NE, ENE, E, ESE, SE, SSE, S, SSW, SW, WSW, W, WNW, NW, NNW }
    public enum SiteExitType { SinglePoint = 0, CircularFence = 1 }
    public enum TelematicsProvider { None, Omnitracs, Pedigree, OpenCab, GenericLaunchIntentTSP, Testid, Eroad, Samsara, Geotab, PlatformScience }

    /// <summary>stubs/Backend/seed.json</summary>
    public class Seed
    {
        public int TokenLifetimeSeconds { get; set; } = 3600;
        /// <summary>A refresh token is refused this many seconds after it was issued; 0: never.</summary>
        public int RefreshTokenLifetimeSeconds { get; set; }
        public string ClientId { get; set; } = "ixvanix-mobile";
        public List<SeedUser> Users { get; set; } = new();
        public List<SeedVehicle> Vehicles { get; set; } = new();
        public List<SiteSyncDto> Sites { get; set; } = new();
        public List<SeedAlert> Alerts { get; set; } = new();
        public List<AlertTypeSyncDto> AlertTypes { get; set; } = new();
        public List<AlertImageDto> AlertImages { get; set; } = new();
        public List<AlertSettingDto> AlertSettings { get; set; } = new();
        public AppVersionSupportDto AppVersions { get; set; } = new();
        public List<SeedDecision> Decisions { get; set; } = new();
        public List<SeedTsp> TspProviders { get; set; } = new();
        public List<SeedCode> SignInCodes { get; set; } = new();
        /// <summary>"PLATE-STATE" -> device token already holding that vehicle's session.</summary>
        public Dictionary<string, string> VehicleSessions { get; set; } = new();
        /// <summary>username -> device token already holding that user's session.</summary>
        public Dictionary<string, string> UserSessions { get; set; } = new();

        public static Seed Load(string path)
        {
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
                Converters = { new JsonStringEnumConverter() }
            };
            return JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), options);
        }
    }

    public class SeedUser
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MemberId { get; set; }
        public string ExternalProvider { get; set; }
        public int AccountNumber { get; set; }
    }

    public class SeedVehicle
    {
        public string LicensePlate { get; set; }
        public string BaseState { get; set; }
        public string Vin { get; set; }
        public int AccountNumber { get; set; }
        public DeviceType DeviceType { get; set; }
        public long DeviceId { get; set; }
        /// <summary>The vehicle name a telematics app knows it by (data-api-svc omni/vehicle/{name}).</summary>
        public string OmniName { get; set; }
    }

    /// <summary>Mirrors Models.Alert; Source says which endpoint serves it: static, dynamic or parking.</summary>
    public class SeedAlert : AlertDto
    {
        public string Source { get; set; }
    }

    public class SeedDecision
    {
        public int SiteId { get; set; }
        public string Vin { get; set; }
        public DecisionResult Result { get; set; }
        public string PullInReason { get; set; }
        public int PullinRate { get; set; }
    }

    /// <summary>A telematics provider's API key (PKCE challenge answer, HMAC key) and the VINs its admin enrolled.</summary>
    public class SeedTsp
    {
        public string TspId { get; set; }
        public string KeyId { get; set; }
        public string ApiKey { get; set; }
        public List<string> Vins { get; set; } = new();
    }

    public class SeedCode
    {
        public string Code { get; set; }
        public string Username { get; set; }
        public TelematicsProvider TelematicsProvider { get; set; }
        public DateTimeOffset ExpiresAt { get; set; }
    }

    /// <summary>Mirrors Models.Alert.</summary>
    public class AlertDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string AlertTypeCategory { get; set; }
        public double SiteDistance { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string State { get; set; }
        public double Radius { get; set; }
        public DirectionOfTravel DirectionOfTravel { get; set; }
        public string DetectionAlgorithm { get; set; }
        public string EncodedPolyline { get; set; }
        public Priority Priority { get; set; }
        public Dictionary<string, string> DynamicMetadata { get; set; }
        public AlertClassification Classification { get; set; }

        public AlertDto At(double siteDistance)
        {
            var copy = (AlertDto)MemberwiseClone();
            copy.SiteDistance = Math.Round(siteDistance, 1);
            return copy;
        }
    }

    /// <summary>Mirrors Models.AlertImage (its System.Text.Json names).</summary>
    public class AlertImageDto
    {
        [JsonPropertyName("id")] public string Id { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; }
        [JsonPropertyName("imageBase64")] public string ImageBase64 { get; set; }
        [JsonPropertyName("imageNightTimeBase64")] public string ImageNightTimeBase64 { get; set; }
        [JsonPropertyName("updatedAt")] public DateTime UpdatedAt { get; set; }
    }

    /// <summary>Mirrors Models.AlertSetting; FeatureStatus and Settings values are the EnumMember strings.</summary>
    public class AlertSettingDto
    {
        public int AccountNumber { get; set; }
        public string FeatureStatus { get; set; }
        public bool AlertPushNotificationStatus { get; set; }
        public Dictionary<string, string> Settings { get; set; }
    }

    /// <summary>Mirrors Models.AlertTypeSync (offline-sync table AlertTypeSync).</summary>
    public class AlertTypeSyncDto
    {
        public string Id { get; set; }
        public string Category { get; set; }
        public string CategoryDescription { get; set; }
        public Priority Priority { get; set; }
        public string Description { get; set; }
        public string ImageBase64 { get; set; }
        public string ImageNighttimeBase64 { get; set; }
        public string DisplayText1 { get; set; }
        public string DisplayText2 { get; set; }
        public string DisplayText3 { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// Mirrors Models.SiteSync (offline-sync table SiteSync). Left out: Priority (fixed to Site by the
    /// model), AlertTypeCategory (computed) and ShouldShow (app-side state).
    /// </summary>
    public class SiteSyncDto
    {
        public string Id { get; set; }
        public int SiteId { get; set; }
        public string SiteName { get; set; }
        public bool IsRfid { get; set; }
        public double SiteDistance { get; set; }
        public double RampEntranceLongitude { get; set; }
        public double RampEntranceLatitude { get; set; }
        public double SiteEntranceLongitude { get; set; }
        public double SiteEntranceLatitude { get; set; }
        public double? WimLongitude { get; set; }
        public double? WimLatitude { get; set; }
        public double? WimDistance { get; set; }
        public DirectionOfTravel DirectionOfTravel { get; set; }
        public double? IcnLatitude { get; set; }
        public double? IcnLongitude { get; set; }
        public bool WimSite { get; set; }
        public int WIMTimeout { get; set; }
        public int IdFromSite { get; set; }
        public double SiteExitLongitude { get; set; }
        public double SiteExitLatitude { get; set; }
        public double SiteExitRadius { get; set; }
        public double? ComplianceLatitude { get; set; }
        public double? ComplianceLongitude { get; set; }
        public double? ComplianceDistance { get; set; }
        public ComplianceType ComplianceType { get; set; }
        public SiteExitType SiteExitType { get; set; }
        public string Version { get; set; }
    }

    /// <summary>Mirrors Models.AppVersionSupport.</summary>
    public class AppVersionSupportDto
    {
        public string MinimumRequired { get; set; }
        public string MinimumRecommended { get; set; }
    }

    /// <summary>Mirrors Models.Vehicle (licensePlate and vehicleIdentificationNumber are its JsonProperty names).</summary>
    public class VehicleDto
    {
        [JsonPropertyName("licensePlate")] public string LicensePlate { get; set; }
        public string BaseState { get; set; }
        [JsonPropertyName("vehicleIdentificationNumber")] public string Vin { get; set; }
        public int AccountNumber { get; set; }
        public DeviceType DeviceType { get; set; }
        public long DeviceId { get; set; }

        public static VehicleDto From(SeedVehicle v) => new VehicleDto
        {
            LicensePlate = v.LicensePlate, BaseState = v.BaseState, Vin = v.Vin,
            AccountNumber = v.AccountNumber, DeviceType = v.DeviceType, DeviceId = v.DeviceId
        };
    }

    /// <summary>Mirrors Models.VehicleDeviceType.</summary>
    public record VehicleDeviceTypeDto(long DeviceId, DeviceType DeviceType);

    /// <summary>Mirrors Models.Decision.</summary>
    public record DecisionDto(string LicensePlateNumber, string LicensePlateState, string Vin, int SiteId,
                              DecisionResult Result, string PullInReason, int PullinRate);

    /// <summary>Mirrors Models.CodeValidationResponse.</summary>
    public record CodeValidationResponseDto(string Username, TelematicsProvider TelematicsProvider, bool IsExpired,
                                            bool IsNotMatch, bool IsAuthenticated, bool IsValidated);

    /// <summary>Mirrors Models.PkceInitResp.</summary>
    public record PkceInitRespDto(string Code, long CreatedAt);

    /// <summary>Mirrors Models.TspApiKey (camelCase JsonObject).</summary>
    public record TspApiKeyDto([property: JsonPropertyName("id")] string Id, [property: JsonPropertyName("apiKey")] string ApiKey);

    /// <summary>Mirrors Models.WebApiError.</summary>
    public record WebApiErrorDto(string Message);
}
