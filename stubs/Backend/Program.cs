// Stands in for the vendor backend the app talks to: the *.example API hosts its repositories call,
// the offline-sync tables, the sign-in service's token endpoint and an NTP server. Answers are
// computed from the request, from seed.json and from what was sent before; every request is logged.
// Start: dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080 [--Ntp:Port 5123] [--Seed path]
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Backend;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using static Backend.Api;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var seedPath = builder.Configuration["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
var state = new BackendState(Seed.Load(seedPath));
var seed = state.Seed;
var app = builder.Build();

// Log every request: method, host, path, body (multipart bodies are decoded by their endpoint).
app.Use(async (ctx, next) =>
{
    var req = ctx.Request;
    req.EnableBuffering();
    string body;
    if ((req.ContentType ?? "").StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
        body = $"<multipart, {req.ContentLength} bytes>";
    else
    {
        using (var reader = new StreamReader(req.Body, Encoding.UTF8, false, 1024, leaveOpen: true))
            body = await reader.ReadToEndAsync();
        req.Body.Position = 0;
    }
    ctx.Items["body"] = body;
    var auth = req.Headers.Authorization.Count > 0 ? " [bearer]" : "";
    Log($"--> {req.Method} {req.Host}{req.Path}{req.QueryString}{auth}{(body.Length > 0 ? " body: " + body : "")}");
    await next();
    Log($"<-- {ctx.Response.StatusCode} {req.Method} {req.Host}{req.Path}");
});

// ---- identity-api.example: the sign-in service (token endpoint per the token contract) and sign-in codes
var identity = app.MapGroup("/").RequireHost("identity-api.example");
identity.MapPost("/connect/token", async (HttpContext ctx) =>
{
    var form = await ctx.Request.ReadFormAsync();
    if (form["client_id"] != seed.ClientId) return TokenError("invalid_client", "The client is unknown.");
    switch (form["grant_type"].ToString())
    {
        case "password":
        {
            var user = seed.Users.FirstOrDefault(u => string.Equals(u.Username, form["username"], StringComparison.OrdinalIgnoreCase));
            var password = form["password"].ToString();
            bool ok;
            lock (state.Lock)
                ok = user != null && password.Length > 0 && (user.Password == password ||
                     state.DevicePasswords.TryGetValue(user.Username, out var devicePasswords) && devicePasswords.Contains(password));
            if (!ok) return TokenError("invalid_grant", "The user name or password is incorrect.");
            return UserToken(state, user);
        }
        case "refresh_token":
        {
            string username = null;
            lock (state.Lock)
                if (state.RefreshTokens.Remove(form["refresh_token"].ToString(), out var r) && r.ExpiresAt > DateTimeOffset.UtcNow) username = r.Username;
            var user = seed.Users.FirstOrDefault(x => x.Username == username);
            if (user == null) return TokenError("invalid_grant", "The refresh token is invalid or expired.");
            return UserToken(state, user);
        }
        case "client_credentials":
        {
            var (access, _) = state.Issue(new IssuedToken { Kind = TokenKind.Client }, false);
            return Json(new { access_token = access, expires_in = seed.TokenLifetimeSeconds, token_type = "Bearer" });
        }
        case "tsp_hmac":
        {
            string vin = form["vin"], tspId = form["tsp_id"], deviceId = form["device_id"], keyId = form["api_key_id"];
            PkceExchange exchange;
            lock (state.Lock) state.Pkce.TryGetValue(deviceId ?? "", out exchange);
            if (exchange?.IssuedKey == null || !Same(exchange.TspId, tspId) || !Same(exchange.Vin, vin))
                return TokenError("invalid_grant", "The device has not completed the key exchange for this vehicle.");
            var key = string.IsNullOrEmpty(keyId) ? exchange.IssuedKey : seed.TspProviders.FirstOrDefault(k => k.KeyId == keyId);
            if (key == null || !Same(key.TspId, tspId)) return TokenError("invalid_grant", "The API key is unknown.");
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key.ApiKey));
            var expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(tspId + deviceId + vin + form["nonce"] + form["request_ts"])));
            if (expected != form["hmac"]) return TokenError("invalid_grant", "The HMAC does not match.");
            var (access, _) = state.Issue(new IssuedToken { Kind = TokenKind.Tsp, Username = "{ALLUSERS}", MemberId = vin, ExternalProvider = tspId }, false);
            return Json(new
            {
                access_token = access, expires_in = seed.TokenLifetimeSeconds, token_type = "Bearer", username = "{ALLUSERS}",
                email = "", first_name = "", last_name = "", member_id = vin, external_provider = tspId
            });
        }
        default:
            return TokenError("unsupported_grant_type", $"The grant type '{form["grant_type"]}' is not supported.");
    }
});
identity.MapPost("/api/code/validation", (HttpContext ctx) =>
{
    var body = Body(ctx);
    string userCode = Str(body, "UserCode"), password = Str(body, "Password");
    var code = seed.SignInCodes.FirstOrDefault(c => c.Code == userCode);
    if (code == null || string.IsNullOrEmpty(password))
        return Json(new CodeValidationResponseDto(null, TelematicsProvider.None, false, true, false, false));
    lock (state.Lock)
    {
        // A code signs in one device only; a second use answers IsAuthenticated (the app says "invalid").
        if (state.UsedCodes.Contains(code.Code))
            return Json(new CodeValidationResponseDto(null, TelematicsProvider.None, false, false, true, false));
        if (code.ExpiresAt < DateTimeOffset.UtcNow)
            return Json(new CodeValidationResponseDto(null, TelematicsProvider.None, true, false, false, false));
        state.UsedCodes.Add(code.Code);
        // The device then signs in with the password grant using this device password.
        if (!state.DevicePasswords.TryGetValue(code.Username, out var set)) state.DevicePasswords[code.Username] = set = new();
        set.Add(password);
    }
    return Json(new CodeValidationResponseDto(code.Username, code.TelematicsProvider, false, false, false, true));
}).Client(state);

// ---- versions-api.example
app.MapGroup("/").RequireHost("versions-api.example")
   .MapGet("/app/versions", () => Json(seed.AppVersions)).Client(state);

// ---- pkce-api.example: device key exchange for telematics providers
var pkce = app.MapGroup("/").RequireHost("pkce-api.example");
pkce.MapPost("/pkce", (HttpContext ctx) =>
{
    var body = Body(ctx);
    string deviceId = Str(body, "DeviceId"), tspId = Str(body, "TspId"), vin = Str(body, "Vin");
    if (string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(tspId)) return Error(400, "DeviceId and TspId are required.");
    if (state.VehicleByVin(vin) == null) return Error(404, $"Vehicle {vin} not found.");
    var exchange = new PkceExchange { TspId = tspId, Vin = vin, Code = BackendState.NewSecret(), CreatedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
    lock (state.Lock) state.Pkce[deviceId] = exchange;
    return Json(new PkceInitRespDto(exchange.Code, exchange.CreatedAt));
}).Client(state);
pkce.MapPost("/pkce/challenge", (HttpContext ctx) =>
{
    var body = Body(ctx);
    string deviceId = Str(body, "DeviceId"), challenge = Str(body, "Challenge"), tspId = Str(body, "TspId");
    PkceExchange exchange;
    lock (state.Lock) state.Pkce.TryGetValue(deviceId ?? "", out exchange);
    if (exchange == null) return Error(404, "Device ID was not found.");
    var expected = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(deviceId + exchange.TspId + exchange.Vin + exchange.CreatedAt + exchange.Code)));
    if (!Same(tspId, exchange.TspId) || challenge != expected || DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - exchange.CreatedAt > 10 * 60 * 1000)
        return Error(401, "The code challenge does not match.");
    // A provider that has not enrolled this VIN gives no key (the app reports admin setup not complete).
    var key = seed.TspProviders.FirstOrDefault(t => Same(t.TspId, tspId) && t.Vins.Any(v => Same(v, exchange.Vin)));
    lock (state.Lock) exchange.IssuedKey = key;
    return Json(new TspApiKeyDto(key?.KeyId, key?.ApiKey));
}).Client(state);

// ---- sites-api.example / alerts-api.example: offline-sync tables (anonymous)
app.MapGroup("/").RequireHost("sites-api.example")
   .MapGet("/tables/SiteSync", (HttpContext ctx) => Json(Page(seed.Sites, ctx)));
app.MapGroup("/").RequireHost("alerts-api.example")
   .MapGet("/tables/AlertTypeSync", (HttpContext ctx) => Json(Page(seed.AlertTypes, ctx)));

// ---- alerts-read.example: alerts near a position, alert images
var alertsRead = app.MapGroup("/").RequireHost("alerts-read.example");
alertsRead.MapGet("/api/v2/alerts/getstaticalerts", (HttpContext ctx) => AlertsNear(seed, ctx, "static", 1, false)).User(state);
// The app passes its fetch radius in kilometres here (metres to the other two).
alertsRead.MapGet("/api/v2/alerts/getdynamicalerts", (HttpContext ctx) => AlertsNear(seed, ctx, "dynamic", 1000, true)).User(state);
alertsRead.MapGet("/api/v2/parking/getoffstreetparking", (HttpContext ctx) => AlertsNear(seed, ctx, "parking", 1, false)).User(state);
alertsRead.MapGet("/api/v2/alerts/getalertimages", (HttpContext ctx) =>
{
    if (!DateTime.TryParse(ctx.Request.Query["lastUpdatedDateTime"], CultureInfo.InvariantCulture,
                           DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var since))
        return Error(400, "lastUpdatedDateTime is required.");
    return Json(seed.AlertImages.Where(i => i.UpdatedAt.ToUniversalTime() > since).ToArray());
}).User(state);

// ---- alerts-service.example
var alertsService = app.MapGroup("/").RequireHost("alerts-service.example");
alertsService.MapPost("/events/alert", () => Results.Ok()).User(state);
alertsService.MapGet("/alert/settings/{accountNumber:int}", (int accountNumber) =>
{
    var settings = seed.AlertSettings.FirstOrDefault(s => s.AccountNumber == accountNumber);
    return settings == null ? Results.NotFound() : Json(settings);
}).User(state);

// ---- events-api.example: geolocation events, decisions, bypass transactions, heartbeats
var events = app.MapGroup("/").RequireHost("events-api.example");
events.MapPost("/events/geolocation", (HttpContext ctx) =>
{
    var body = Body(ctx);
    var siteId = body?["SiteId"]?.GetValue<int>() ?? 0;
    if (!seed.Sites.Any(s => s.IdFromSite == siteId)) return Error(404, $"Site {siteId} not found.");
    return Results.Text(body.ToJsonString(Out), "application/json");
}).User(state);
events.MapGet("/decisions/{siteId:int}/{vehicle}", (int siteId, string vehicle) =>
{
    if (!seed.Sites.Any(s => s.IdFromSite == siteId)) return Error(404, $"Site {siteId} not found.");
    var v = state.VehicleByVin(vehicle);
    var dash = vehicle.LastIndexOf('-');
    if (v == null && dash > 0) v = state.VehicleByPlate(vehicle.Substring(0, dash), vehicle.Substring(dash + 1));
    if (v == null) return Error(404, $"Vehicle {vehicle} not found.");
    var d = seed.Decisions.FirstOrDefault(x => x.SiteId == siteId && Same(x.Vin, v.Vin));
    if (d == null) return Error(404, $"No decision for vehicle {vehicle} at site {siteId}.");
    return Json(new DecisionDto(v.LicensePlate, v.BaseState, v.Vin, siteId, d.Result, d.PullInReason, d.PullinRate));
}).User(state);
events.MapPost("/decisions/icn", (HttpContext ctx) => Results.Text(Body(ctx)?.ToJsonString(Out) ?? "null", "application/json")).User(state);
events.MapPost("/events/bypass", () => Results.Ok()).User(state);
events.MapPost("/events/heartbeat", (HttpContext ctx) =>
{
    var body = Body(ctx) as JsonObject ?? new JsonObject();
    body["ServerReceiveTimestamp"] = DateTimeOffset.UtcNow;
    return Results.Text(body.ToJsonString(Out), "application/json");
}).User(state);

// ---- registry-api.example: EULA acknowledgements
app.MapGroup("/").RequireHost("registry-api.example").MapPost("/api/v1/eula", (HttpContext ctx) =>
{
    var caller = (IssuedToken)ctx.Items["caller"];
    var who = caller.Kind == TokenKind.Tsp ? caller.MemberId : caller.Username;
    lock (state.Lock)
    {
        if (!state.EulaAcks.TryGetValue(who, out var list)) state.EulaAcks[who] = list = new();
        list.Add((string)ctx.Items["body"]);
        Log($"    EULA acknowledged by {who} ({list.Count} on record)");
    }
    return Json(true);
}).User(state);

// ---- bypass-api.example: sessions per device (a claim always takes the session over; the app asks the driver first)
var bypass = app.MapGroup("/").RequireHost("bypass-api.example");
bypass.MapGet("/sessions/vehicles/{plateState}", (string plateState) => SessionGet(state, state.VehicleSessions, plateState.ToUpperInvariant())).User(state);
bypass.MapPost("/sessions/vehicles/{plateState}", (HttpContext ctx, string plateState) => SessionClaim(state, state.VehicleSessions, plateState.ToUpperInvariant(), ctx)).User(state);
bypass.MapDelete("/sessions/vehicles/{plateState}/{deviceId}", (string plateState, string deviceId) => SessionRelease(state, state.VehicleSessions, plateState.ToUpperInvariant(), deviceId)).User(state);
bypass.MapGet("/sessions/users/current", (HttpContext ctx) => SessionGet(state, state.UserSessions, UserKey(ctx))).User(state);
bypass.MapPost("/sessions/users/current", (HttpContext ctx) => SessionClaim(state, state.UserSessions, UserKey(ctx), ctx)).User(state);
bypass.MapDelete("/sessions/users/current/{deviceId}", (HttpContext ctx, string deviceId) => SessionRelease(state, state.UserSessions, UserKey(ctx), deviceId)).User(state);
bypass.MapPost("/sessions/vehicles/tsp/auth", (HttpContext ctx) =>
{
    var body = Body(ctx);
    var vin = Str(body, "Vin");
    if (state.VehicleByVin(vin) == null) return Error(404, $"Vehicle {vin} not found.");
    lock (state.Lock) state.TspAuthorizations.Add($"{vin} via {Str(body, "Source")} ({Str(body, "Id")})");
    return Results.Ok();
}).User(state);

// ---- data-api-svc.example: vehicle lookup by the name a telematics app uses
app.MapGroup("/").RequireHost("data-api-svc.example").MapGet("/omni/vehicle/{name}", (string name) =>
{
    var v = seed.Vehicles.FirstOrDefault(x => Same(x.OmniName, name));
    return v == null ? Error(404, $"Vehicle {name} not found.") : Json(VehicleDto.From(v));
}).User(state);

// ---- telemetry-api.example: vehicles, device types, vehicle images, GPS traces, heartbeats
var telemetry = app.MapGroup("/").RequireHost("telemetry-api.example");
telemetry.MapGet("/vehicles", (HttpContext ctx) =>
{
    var caller = (IssuedToken)ctx.Items["caller"];
    var account = seed.Users.FirstOrDefault(u => Same(u.Username, caller.Username))?.AccountNumber;
    var list = seed.Vehicles.Where(v => caller.Kind == TokenKind.Tsp ? Same(v.Vin, caller.MemberId) : v.AccountNumber == account);
    return Json(list.Select(VehicleDto.From).ToList());
}).User(state);
telemetry.MapGet("/vehicles/{vin}/devicetype", (string vin) =>
{
    var v = state.VehicleByVin(vin);
    return v == null ? Error(404, $"Vehicle {vin} not found.") : Json(new VehicleDeviceTypeDto(v.DeviceId, v.DeviceType));
}).User(state);
telemetry.MapGet("/VehicleImage/download", (string id) =>
{
    byte[] image;
    lock (state.Lock) state.VehicleImages.TryGetValue(id ?? "", out image);
    return image == null ? Results.Text("null", "application/json", statusCode: 404) : Json(Convert.ToBase64String(image));
}).User(state);
telemetry.MapPost("/VehicleImage/upload/{name}", async (HttpContext ctx, string name) =>
{
    var file = (await ctx.Request.ReadFormAsync()).Files["image"];
    if (file == null) return Error(400, "The multipart part 'image' is missing.");
    using var ms = new MemoryStream();
    await file.CopyToAsync(ms);
    lock (state.Lock) state.VehicleImages[name] = ms.ToArray();
    Log($"    vehicle image {name}: {ms.Length} bytes ({file.ContentType})");
    return Json(new { Id = name, Length = ms.Length });
}).User(state);
telemetry.MapPost("/api/v1/location/gpslocations", async (HttpContext ctx) =>
{
    var file = (await ctx.Request.ReadFormAsync()).Files["file"];
    if (file == null) return Error(400, "The multipart part 'file' is missing.");
    using var ms = new MemoryStream();
    await file.CopyToAsync(ms);
    var bytes = ms.ToArray();
    if (bytes.Length > 2 && bytes[0] == 0x1f && bytes[1] == 0x8b)
    {
        using var unzipped = new MemoryStream();
        using (var gz = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress)) gz.CopyTo(unzipped);
        bytes = unzipped.ToArray();
    }
    JsonNode trace;
    try { trace = JsonNode.Parse(bytes); } catch (JsonException) { return Error(400, "The GPS trace is not JSON."); }
    var points = trace?["gpsLocations"] as JsonArray ?? new JsonArray();
    Log($"    gps trace {file.FileName}: device {trace?["deviceNumber"]}, postedTime {trace?["postedTime"]}, {points.Count} points");
    foreach (var p in points)
        Log($"      lat {p?["latitude"]} lon {p?["longitude"]} ts {p?["timestamp"]} tz {p?["timezone"]} speed {p?["speed"]} dir {p?["direction"]} acc {p?["locationAccuracy"]}");
    return Json(true);
}).User(state);
telemetry.MapPost("/api/v1/telemetry/heartbeat/{provider}/{memberId}", (string provider, string memberId) =>
{
    Log($"    in-motion heartbeat from {provider}/{memberId}");
    return Results.Ok();
}).User(state);

app.MapFallback((HttpContext ctx) => Error(404, $"No endpoint {ctx.Request.Method} {ctx.Request.Path} on host {ctx.Request.Host}."));

// ---- NTP on UDP, and the bound addresses for whoever started us
var ntpPort = NtpResponder.Start(app.Configuration.GetValue("Ntp:Port", 5123), app.Lifetime.ApplicationStopping);
Log($"NTP listening on: 127.0.0.1:{ntpPort}");
app.Lifetime.ApplicationStarted.Register(() =>
{
    var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses;
    Log($"Backend listening on: {string.Join(", ", addresses ?? Array.Empty<string>())} (seed {seedPath})");
});
app.Run();

namespace Backend
{
    /// <summary>Stands in for the vendor backend: response helpers, auth filters and the computed answers.</summary>
    public static class Api
    {
        public static readonly JsonSerializerOptions Out = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null, DictionaryKeyPolicy = null, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        static readonly JsonNodeOptions CaseInsensitive = new JsonNodeOptions { PropertyNameCaseInsensitive = true };

        public static void Log(string line) => Console.WriteLine("[backend] " + line);
        public static IResult Json(object value, int status = 200) => Results.Json(value, Out, statusCode: status);
        public static IResult Error(int status, string message) => Json(new WebApiErrorDto(message), status);
        public static IResult TokenError(string error, string description) => Json(new { error, error_description = description }, 400);
        public static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static JsonNode Body(HttpContext ctx)
        {
            var text = ctx.Items["body"] as string;
            if (string.IsNullOrWhiteSpace(text)) return null;
            try { return JsonNode.Parse(text, CaseInsensitive); } catch (JsonException) { return null; }
        }

        public static string Str(JsonNode node, string name) => node?[name]?.GetValue<string>();

        /// <summary>User-token endpoints: 401 unless the bearer is a known, unexpired user or TSP token.</summary>
        public static RouteHandlerBuilder User(this RouteHandlerBuilder endpoint, BackendState state) =>
            endpoint.AddEndpointFilter(async (ic, next) =>
            {
                var caller = state.Caller(ic.HttpContext);
                if (caller == null || caller.Kind == TokenKind.Client) return Unauthorized(ic.HttpContext);
                ic.HttpContext.Items["caller"] = caller;
                return await next(ic);
            });

        /// <summary>Client-credential endpoints: 401 unless the bearer is a known, unexpired token.</summary>
        public static RouteHandlerBuilder Client(this RouteHandlerBuilder endpoint, BackendState state) =>
            endpoint.AddEndpointFilter(async (ic, next) =>
            {
                var caller = state.Caller(ic.HttpContext);
                if (caller == null) return Unauthorized(ic.HttpContext);
                ic.HttpContext.Items["caller"] = caller;
                return await next(ic);
            });

        static IResult Unauthorized(HttpContext ctx)
        {
            ctx.Response.Headers.WWWAuthenticate = "Bearer";
            return Error(401, "The access token is missing, unknown or expired.");
        }

        public static IResult UserToken(BackendState state, SeedUser user)
        {
            var (access, refresh) = state.Issue(new IssuedToken
            {
                Kind = TokenKind.User, Username = user.Username, MemberId = user.MemberId, ExternalProvider = user.ExternalProvider
            }, true);
            return Json(new
            {
                access_token = access, refresh_token = refresh, expires_in = state.Seed.TokenLifetimeSeconds, token_type = "Bearer",
                username = user.Username, email = user.Email ?? "", first_name = user.FirstName ?? "", last_name = user.LastName ?? "",
                member_id = user.MemberId ?? "", external_provider = user.ExternalProvider ?? ""
            });
        }

        /// <summary>Alerts of one source within radius (× unitToMeters) of latitude/longitude, nearest first;
        /// with a heading, only alerts whose direction of travel is within 90° of it.</summary>
        public static IResult AlertsNear(Seed seed, HttpContext ctx, string source, double unitToMeters, bool useHeading)
        {
            var q = ctx.Request.Query;
            if (!Num(q["latitude"], out var lat) || !Num(q["longitude"], out var lon) || !Num(q["radius"], out var radius))
                return Error(400, "latitude, longitude and radius are required.");
            double heading = 0;
            if (useHeading && !Num(q["heading"], out heading)) return Error(400, "heading is required.");
            var alerts = seed.Alerts
                .Where(a => Same(a.Source, source))
                .Where(a => !useHeading || BackendState.HeadingDifference(heading, (int)a.DirectionOfTravel * 22.5) <= 90)
                .Select(a => a.At(BackendState.DistanceMeters(lat, lon, a.Latitude, a.Longitude)))
                .Where(a => a.SiteDistance <= radius * unitToMeters)
                .OrderBy(a => a.SiteDistance)
                .ToArray();
            return Json(alerts);
        }

        static bool Num(string text, out double value) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        /// <summary>Offline-sync pull: honours $skip and $top when the client pages.</summary>
        public static T[] Page<T>(System.Collections.Generic.List<T> rows, HttpContext ctx)
        {
            int.TryParse(ctx.Request.Query["$skip"], out var skip);
            var query = rows.Skip(skip);
            if (int.TryParse(ctx.Request.Query["$top"], out var top)) query = query.Take(top);
            return query.ToArray();
        }

        public static string UserKey(HttpContext ctx) => ((IssuedToken)ctx.Items["caller"]).Username.ToLowerInvariant();

        /// <summary>200 with the holding device token as a JSON string, or 404 with null when nobody holds it.</summary>
        public static IResult SessionGet(BackendState state, System.Collections.Generic.Dictionary<string, string> sessions, string key)
        {
            lock (state.Lock)
                return sessions.TryGetValue(key, out var holder) ? Json(holder) : Results.Text("null", "application/json", statusCode: 404);
        }

        public static IResult SessionClaim(BackendState state, System.Collections.Generic.Dictionary<string, string> sessions, string key, HttpContext ctx)
        {
            var device = Body(ctx)?.GetValue<string>() ?? "";
            lock (state.Lock)
            {
                if (sessions.TryGetValue(key, out var previous) && previous != device)
                    Log($"    session {key} taken over from device {previous}");
                sessions[key] = device;
            }
            return Json(device);
        }

        /// <summary>Releases only when the given device holds the session: 200 with its token, else 404 with null.</summary>
        public static IResult SessionRelease(BackendState state, System.Collections.Generic.Dictionary<string, string> sessions, string key, string deviceId)
        {
            var device = deviceId.Replace("(lt)", "<").Replace("(gt)", ">");
            lock (state.Lock)
            {
                if (sessions.TryGetValue(key, out var holder) && holder == device)
                {
                    sessions.Remove(key);
                    return Json(device);
                }
            }
            return Results.Text("null", "application/json", statusCode: 404);
        }
    }
}
