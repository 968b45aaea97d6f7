// Stands in for the vendor backend: what it remembers between requests (issued tokens, sessions
// per device, PKCE exchanges, used sign-in codes, EULA acknowledgements, uploaded vehicle images).
// Everything is kept in memory under one lock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    public enum TokenKind { User, Tsp, Client }

    public class IssuedToken
    {
        public TokenKind Kind { get; set; }
        public string Username { get; set; }
        public string MemberId { get; set; }
        public string ExternalProvider { get; set; }
        public DateTimeOffset ExpiresAt { get; set; }
    }

    public class PkceExchange
    {
        public string TspId { get; set; }
        public string Vin { get; set; }
        public string Code { get; set; }
        public long CreatedAt { get; set; }
        /// <summary>Set once the challenge was answered: the key issued to this device.</summary>
        public SeedTsp IssuedKey { get; set; }
    }

    public class BackendState
    {
        public readonly Seed Seed;
        public readonly object Lock = new object();
        public readonly Dictionary<string, IssuedToken> AccessTokens = new();
        public readonly Dictionary<string, (string Username, DateTimeOffset ExpiresAt)> RefreshTokens = new();   // refresh token -> username
        public readonly Dictionary<string, HashSet<string>> DevicePasswords = new(StringComparer.OrdinalIgnoreCase);
        public readonly HashSet<string> UsedCodes = new();
        public readonly Dictionary<string, PkceExchange> Pkce = new();                // device id -> exchange
        public readonly Dictionary<string, string> VehicleSessions;                   // "PLATE-STATE" -> device token
        public readonly Dictionary<string, string> UserSessions;                      // lower-case username -> device token
        public readonly Dictionary<string, List<string>> EulaAcks = new(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, byte[]> VehicleImages = new(StringComparer.OrdinalIgnoreCase);
        public readonly List<string> TspAuthorizations = new();

        public BackendState(Seed seed)
        {
            Seed = seed;
            VehicleSessions = seed.VehicleSessions.ToDictionary(p => p.Key.ToUpperInvariant(), p => p.Value);
            UserSessions = seed.UserSessions.ToDictionary(p => p.Key.ToLowerInvariant(), p => p.Value);
        }

        public static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

        public (string access, string refresh) Issue(IssuedToken token, bool withRefresh)
        {
            var access = NewSecret();
            var refresh = withRefresh ? NewSecret() : null;
            token.ExpiresAt = DateTimeOffset.UtcNow.AddSeconds(Seed.TokenLifetimeSeconds);
            lock (Lock)
            {
                AccessTokens[access] = token;
                if (refresh != null) RefreshTokens[refresh] = (token.Username, Seed.RefreshTokenLifetimeSeconds > 0 ? DateTimeOffset.UtcNow.AddSeconds(Seed.RefreshTokenLifetimeSeconds) : DateTimeOffset.MaxValue);
            }
            return (access, refresh);
        }

        /// <summary>The bearer token of the request when it is known and not expired, else null.</summary>
        public IssuedToken Caller(HttpContext ctx)
        {
            var header = ctx.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            lock (Lock)
            {
                return AccessTokens.TryGetValue(header.Substring(7).Trim(), out var t) && t.ExpiresAt > DateTimeOffset.UtcNow ? t : null;
            }
        }

        public SeedVehicle VehicleByVin(string vin) =>
            Seed.Vehicles.FirstOrDefault(v => string.Equals(v.Vin, vin, StringComparison.OrdinalIgnoreCase));

        public SeedVehicle VehicleByPlate(string plate, string state) =>
            Seed.Vehicles.FirstOrDefault(v => string.Equals(v.LicensePlate, plate, StringComparison.OrdinalIgnoreCase)
                                            && string.Equals(v.BaseState, state, StringComparison.OrdinalIgnoreCase));

        /// <summary>Great-circle distance in metres.</summary>
        public static double DistanceMeters(double lat1, double lon1, double lat2, double lon2)
        {
            const double r = 6371000;
            double dLat = (lat2 - lat1) * Math.PI / 180, dLon = (lon2 - lon1) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * r * Math.Asin(Math.Sqrt(a));
        }

        /// <summary>Smallest angle between two headings in degrees (0..180).</summary>
        public static double HeadingDifference(double a, double b)
        {
            var d = Math.Abs(((a - b) % 360 + 360) % 360);
            return d > 180 ? 360 - d : d;
        }
    }
}
