/*
 * Exchanges vehicle data with the events service using the user-token helpers: posting
 * geolocation, fetching a decision by plate and state or by VIN for a site, and posting an ICN
 * decision. Each call passes its response through CheckResponseAndGetResult, which accepts only
 * HTTP 200 and otherwise throws with the server's error message when one can be parsed. The
 * geolocation post and both decision lookups log failures and return null, so callers see a
 * missing result rather than an exception. PostDecisionIcn logs and rethrows instead.
 */
using Newtonsoft.Json;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{

    public class DecisionRepository : BaseRepository, IDecisionRepository
    {
        public DecisionRepository(IHttpClientFactoryService clientFactory, IAuthenticationService authenticationService) : base(clientFactory, authenticationService)
        {
        }

        /// <summary>
        /// Returns the server's reply deserialized as GeolocationVehicle. Cancellation and timeout
        /// are caught here too, so they also return null.
        /// </summary>
        public async Task<GeolocationVehicle> PostGeolocation(GeolocationVehicle geolocationVehicle, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                string url = $"https://events-api.example/events/geolocation";
                var response = await PostHttpRequest(url, geolocationVehicle, cancellationToken);
                var result = await CheckResponseAndGetResult(response);
                return JsonConvert.DeserializeObject<GeolocationVehicle>(result);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error posting geolocation");
                return null;
            }
        }

        public async Task<Decision> GetDecision(string plate, string state, string siteId)
        {
            try
            {
                // Values are inserted as given. For example, siteId "S1", plate "ABC123" and state
                // "TX" give ".../decisions/S1/ABC123-TX".
                var url = $"https://events-api.example/decisions/{siteId}/{plate}-{state}";
                var response = await SendHttpRequest(url);
                var result = await CheckResponseAndGetResult(response);

                return JsonConvert.DeserializeObject<Decision>(result);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error getting decision for vehicle {state}-{plate}", state, plate);
                return null;
            }
        }

        public async Task<Decision> GetDecision(string vin, string siteId)
        {
            try
            {
                // Same lookup keyed by VIN alone. For example, siteId "S1" and vin "V1" give
                // ".../decisions/S1/V1".
                var url = $"https://events-api.example/decisions/{siteId}/{vin}";
                var response = await SendHttpRequest(url);
                var result = await CheckResponseAndGetResult(response);

                return JsonConvert.DeserializeObject<Decision>(result);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error getting decision for vehicle {vin}", vin);

                return null;
            }
        }

        /// <summary>
        /// Unlike the lookups, failures are rethrown after logging, so callers learn the post did
        /// not succeed. A successful response body is ignored.
        /// </summary>
        public async Task PostDecisionIcn(Decision decision)
        {
            try
            {
                string url = "https://events-api.example/decisions/icn";
                var response = await PostHttpRequest(url, decision);

                await CheckResponseAndGetResult(response);
            }
            catch(Exception ex)
            {
                Serilog.Log.Error(ex, "Error posting decision");
                throw;
            }
        }

        /// <summary>
        /// Any status other than 200, including other 2xx codes, throws HttpRequestException. For a
        /// 400 whose body is {"Message":"bad plate"}, the message ends "HTTP 400 (BadRequest) with
        /// the following message: bad plate". On 200, the body text is returned for the caller to
        /// deserialize.
        /// </summary>
        private async Task<string> CheckResponseAndGetResult(HttpResponseMessage response)
        {
            //This flow handles both errors as well as BadRequest responses
            //bad request is when we expect an error response to look at so they are combined here
            if (response.StatusCode != HttpStatusCode.OK)
            {
                string error;
                try
                {
                    //try to parse error message from response
                    var apiError = JsonConvert.DeserializeObject<WebApiError>(await response.Content.ReadAsStringAsync());

                    // The server message is used only when the body parses to a WebApiError with a
                    // non-empty Message. A null result, an empty message or a parse failure all
                    // give the fallback text.
                    error = apiError != null && !string.IsNullOrEmpty(apiError.Message) ? apiError.Message : @"No error message in response";
                }
                catch
                {
                    error = @"No error message in response";
                }
                throw new HttpRequestException($"Expected HTTP 200 (OK), but received status HTTP {(int)response.StatusCode} ({response.StatusCode}) with the following message: {error}");
            }

            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
