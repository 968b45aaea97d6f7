/*
 * Authenticates a vehicle, identified by its VIN, with a telematics provider through a challenge
 * exchange. Each call makes and caches a new random device id, asks the PKCE repository to start
 * authentication, and hashes the reply together with the request values into a code challenge. It
 * then trades that challenge for an API key, which the authentication service uses for the final
 * TSP authentication. Failures are logged with the VIN and provider. For foreground calls only,
 * they also send the user to the telematics error page.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Models.VinPkce;
using IxvaNix.Bypass.Mobile.Core.Routing;
using IxvaNix.Bypass.Mobile.Core.Security;
using System.Security.Cryptography;
using Serilog;
using IxvaNix.Bypass.Mobile.Core.Implementation.Exceptions;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class VehicleAuthenticationService : IVehicleAuthenticationService
    {
        private readonly IPkceRepository pkceRepository;
        private readonly ITelematicsIntegrationRouter telematicsIntegrationRouter;
        private readonly IAuthenticationService authService;
        private readonly ICacheService cacheService;
        private const string DeviceIdKey = "DEVICE_ID";

        public VehicleAuthenticationService(
            IPkceRepository pkceRepository,
            ITelematicsIntegrationRouter telematicsIntegrationRouter,
            IAuthenticationService authService,
            ICacheService cacheService)
        {
            this.pkceRepository = pkceRepository;
            this.telematicsIntegrationRouter = telematicsIntegrationRouter;
            this.authService = authService;
            this.cacheService = cacheService;
        }

        public async Task<AuthenticationResult> Authenticate(string vin, TelematicsProvider provider, bool isBackgroundAuthentication)
        {
            Log.Debug("Refreshing token for vehicle {vin} with provider {provider}. isBackground {isBackground}", vin, provider, isBackgroundAuthentication);

            // Upper-cases the provider enum's name, so a member named Foo becomes FOO; this same
            // string goes into every request and into the hash.
            var tspId = provider.ToString().ToUpper();
            // Copies the shared App Center properties into a new dictionary, so adding the VIN,
            // blanking the device id and setting the provider leave the shared set unchanged.
            var logProperties = new System.Collections.Generic.Dictionary<string, string>(AppCenterManager.Current.Properties) { { AppConstants.Settings.Vin, vin } };
            logProperties[AppConstants.Settings.DeviceId] = "";
            logProperties["TelematicsProvider"] = tspId;
            var eventLogger = Log.ForContext(PropertyEnricher.Create(logProperties));

            try
            {
                if (isBackgroundAuthentication)
                {
                    eventLogger.ForContext("InBackground", true).Information("Authenticating VIN");
                }
                else
                {
                    eventLogger.ForContext("InBackground", false).Information("Authenticating VIN");
                }

                string dId = GenerateDeviceId();
                var initReq = new PkceInitReq(dId, tspId, vin);
                var resp = await this.pkceRepository.InitAuth(initReq);

                string ccHash = GenerateCodeChallenge(dId, vin, tspId, resp);
                CodeChallenge chReq = new CodeChallenge(dId, ccHash, tspId);
                var apiKey = await this.pkceRepository.Challenge(chReq);
                // No key object, or one without an ApiKey, is reported as incomplete setup, and
                // the call ends unauthenticated without reaching the TSP step.
                if (apiKey?.ApiKey == null)
                {
                    Log.Warning("TSP API Key was null for {vin} with provider {provider}", vin, provider);
                    eventLogger.ForContext("Error", $"TSP API Key was null for {vin} with provider {provider}").Information("Authenticate VIN Failed");
                    NavigateToErrorPage(TelematicsIntegrationErrorType.AdminSetupNotComplete, isBackgroundAuthentication);
                    return new AuthenticationResult { IsAuthenticated = false };
                }

                var req = new HmacAuth
                {
                    Vin = vin,
                    TspId = tspId,
                    DeviceId = dId,
                    ApiKeyId = apiKey.Id
                };

                // A failed result is logged and may trigger the error page, but it is still
                // returned to the caller unchanged.
                var result = await authService.AuthenticateTsp(req, apiKey.ApiKey);
                if (!result.IsAuthenticated)
                {
                    Log.Warning("TSP authentication failed for {vin} with provider {provider}", vin, provider);
                    eventLogger.ForContext("Error", $"TSP authentication failed for {vin} with provider {provider}").Information("Authenticate VIN Failed");
                    NavigateToErrorPage(TelematicsIntegrationErrorType.AdminSetupNotComplete, isBackgroundAuthentication);
                }

                Log.Debug("TSP authentication successful for {vin} with provider {provider}", vin, provider);
                return result;
            }
            catch (VehicleNotFoundException ex)
            {
                Log.Error(ex, "Vehicle not found for {vin} with provider {provider}", vin, provider);
                eventLogger.ForContext("Error", $"Vehicle not found for {vin} with provider {provider}").Information("Authenticate VIN Failed");
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error authenticating vehicle {vin} with provider {provider}", vin, provider);
                eventLogger.ForContext("Error", $"Error authenticating vehicle {vin} with provider {provider}").Information("Authenticate VIN Failed");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                NavigateToErrorPage(TelematicsIntegrationErrorType.AdminSetupNotComplete, isBackgroundAuthentication);
            }

            return new AuthenticationResult { IsAuthenticated = false };
        }

        /// <summary>
        /// Skips navigation for background calls, so those failures show only in the logs and in
        /// the returned result.
        /// </summary>
        private void NavigateToErrorPage(TelematicsIntegrationErrorType error, bool isBackground)
        {
            if (isBackground)
            {
                return;
            }

            telematicsIntegrationRouter.NavigateToErrorPage(error);
        }

        private string GenerateDeviceId()
        {
            var deviceId = Guid.NewGuid().ToString();
            // Overwrites the cached DEVICE_ID on every call, so the cache holds the id of the most
            // recent attempt.
            cacheService.SaveObject(DeviceIdKey, deviceId);

            return deviceId;
        }

        private string GenerateCodeChallenge(string deviceId, string vin, string tspId, PkceInitResp resp)
        {
            using (var sha = SHA256.Create())
            {
                // Input order is device id, provider, VIN, then the reply's CreatedAt and Code.
                // SHA-256 gives 32 bytes, which Base64 writes as 44 characters.
                var inputString = deviceId + tspId + vin + resp.CreatedAt + resp.Code;
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(inputString)));
            }
        }
    }
}
