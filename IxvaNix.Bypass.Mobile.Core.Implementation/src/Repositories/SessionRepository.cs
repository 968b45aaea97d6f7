/*
 * Reads, claims and releases sessions on the session API, both for a vehicle keyed by plate and
 * state and for the current user. Each public method builds a URL and passes a request delegate to
 * a shared handler. The handler accepts only 200 and 404 and parses the body as a JSON string. It
 * reports any failure to App Center Crashes and rethrows it. Release calls put the device id in
 * the URL path after escaping angle brackets.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class SessionRepository : BaseRepository, ISessionRepository
    {
        public SessionRepository(IHttpClientFactoryService clientFactory, IAuthenticationService authenticationService) : base(clientFactory, authenticationService)
        {
        }

        public async Task<string> GetSessionVehicle(string plate, string state)
        {
            // Plate and state are joined by a hyphen, so plate ABC123 and state TX give
            // .../vehicles/ABC123-TX.
            string sessionVehicleEndpoint = $"https://bypass-api.example/sessions/vehicles/{plate}-{state}";

            return await ExecuteHttpFunctionAndHandleResponse(() =>
                SendHttpRequest(sessionVehicleEndpoint, true));
        }

        public async Task<string> ClaimSessionVehicle(string plate, string state, string deviceId)
        {
            string sessionVehicleEndpoint = $"https://bypass-api.example/sessions/vehicles/{plate}-{state}";

            // Claiming posts the device id as the body to the same URL that the read uses.
            return await ExecuteHttpFunctionAndHandleResponse(() =>
                PostHttpRequest(sessionVehicleEndpoint, deviceId));
        }

        public async Task<string> ReleaseSessionVehicle(string plate, string state, string deviceId)
        {
            string formattedDeviceId = FormatDeviceIdForUrl(deviceId);
            string sessionVehicleEndpoint = $"https://bypass-api.example/sessions/vehicles/{plate}-{state}/{formattedDeviceId}";

            return await ExecuteHttpFunctionAndHandleResponse(() =>
                DeleteHttpRequest(sessionVehicleEndpoint));
        }

        public async Task<string> GetSessionUser()
        {
            string sessionUserEndpoint = "https://bypass-api.example/sessions/users/current";

            return await ExecuteHttpFunctionAndHandleResponse(() =>
                SendHttpRequest(sessionUserEndpoint, true));
        }

        public async Task<string> ClaimSessionUser(string deviceId)
        {
            string sessionUserEndpoint = "https://bypass-api.example/sessions/users/current";

            return await ExecuteHttpFunctionAndHandleResponse(() =>
                PostHttpRequest(sessionUserEndpoint, deviceId));
        }

        public async Task<string> ReleaseSessionUser(string deviceId)
        {
            string formattedDeviceId = FormatDeviceIdForUrl(deviceId);
            string sessionUserEndpoint = $"https://bypass-api.example/sessions/users/current/{formattedDeviceId}";

            return await ExecuteHttpFunctionAndHandleResponse(() =>
                DeleteHttpRequest(sessionUserEndpoint));
        }

        private async Task<string> ExecuteHttpFunctionAndHandleResponse(Func<Task<HttpResponseMessage>> executeHttpFunc)
        {
            try
            {
                var response = await executeHttpFunc.Invoke();
                // A 404 counts as valid, so a missing session returns whatever its body parses to
                // instead of throwing.
                var isResponseValid = response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NotFound;
                if (!isResponseValid)
                    throw new WebException($"Error occurred calling the session repository API (${response.StatusCode})");
                // The body is parsed as a JSON string value, and the unquoted text is returned.
                return JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
            }
            catch(Exception exception)
            {
                // Every failure, including the status check above, is recorded before it is
                // rethrown to the caller.
                Crashes.TrackError(exception);
                throw exception;
            }
        }

        public string FormatDeviceIdForUrl(string deviceId)
        {
            // For example, dev<1> becomes dev(lt)1(gt), and all other characters pass through
            // unchanged.
            return deviceId.Replace("<", "(lt)")
                .Replace(">", "(gt)");
        }
    }
}
