using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models.VinPkce;
using IxvaNix.Bypass.Mobile.Core.Security;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    /// <summary>
    /// Client of the sign-in service's token endpoint: each grant is one form post carrying the
    /// app's client id. A refused grant comes back as a response with Error set, not as an
    /// exception; a send failure is thrown to the caller.
    /// </summary>
    public class AuthenticationServiceAgent : IAuthenticationServiceAgent
    {
        private const string TokenUrl = "https://identity-api.example/connect/token";
        private const string ClientId = "ixvanix-mobile";

        // Goes through the same logging handler as every other call. Content is not logged,
        // because the bodies carry passwords and tokens.
        private readonly HttpClient _client = new HttpClient(HttpMessageHandlerFactory.Get(false));

        public Task<AuthenticationAgentResponse> RequestRefreshToken(string refreshToken, CancellationToken cancellationToken = default(CancellationToken))
        {
            return RequestToken(new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", refreshToken }
            }, cancellationToken);
        }

        public Task<AuthenticationAgentResponse> RequestResourceOwnerPassword(string username, string password)
        {
            return RequestToken(new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", username },
                { "password", password },
                { "scope", "openid offline_access" }
            });
        }

        public Task<AuthenticationAgentResponse> RequestMobileClientToken()
        {
            return RequestToken(new Dictionary<string, string> { { "grant_type", "client_credentials" } });
        }

        /// <summary>
        /// The HMAC fields must already be filled in (AuthenticationService.AuthenticateTsp does it).
        /// </summary>
        public Task<AuthenticationAgentResponse> RequestTspToken(HmacAuth auth)
        {
            return RequestToken(new Dictionary<string, string>
            {
                { "grant_type", "tsp_hmac" },
                { "vin", auth.Vin },
                { "tsp_id", auth.TspId },
                { "device_id", auth.DeviceId },
                { "nonce", auth.Nonce },
                { "request_ts", auth.RequestTs.ToString() },
                { "api_key_id", auth.ApiKeyId },
                { "hmac", auth.HmacHash }
            });
        }

        private async Task<AuthenticationAgentResponse> RequestToken(Dictionary<string, string> fields, CancellationToken cancellationToken = default(CancellationToken))
        {
            fields.Add("client_id", ClientId);

            using (var response = await _client.PostAsync(TokenUrl, new FormUrlEncodedContent(fields), cancellationToken))
            {
                var json = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<AuthenticationAgentResponse>(json) ?? new AuthenticationAgentResponse();

                // A failed status without an OAuth error body still counts as refused.
                if (!response.IsSuccessStatusCode && string.IsNullOrEmpty(result.Error))
                {
                    result.Error = response.StatusCode.ToString();
                }

                return result;
            }
        }
    }
}
