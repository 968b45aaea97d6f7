/*
 * Runs two PKCE calls with the mobile client's credentials: InitAuth posts the initial request and
 * Challenge posts the code challenge and gets a TspApiKey back. Each call maps specific status
 * codes to exceptions and deserializes the body for any other status. Nothing is caught for good:
 * offline errors and the NullReferenceException from a null response after a failed send reach the
 * caller.
 */
using IxvaNix.Bypass.Mobile.Core.Implementation.Exceptions;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class PkceRepository : BaseRepository, IPkceRepository
    {
        public PkceRepository(IHttpClientFactoryService httpClientFactory, IAuthenticationService authenticationService) : base(httpClientFactory, authenticationService)
        { }

        public async Task<PkceInitResp> InitAuth(PkceInitReq req)
        {
            try
            {
                string baseUrl = "https://pkce-api.example";
                string resource = "/pkce";
                var url = baseUrl + resource;
                var response = await PostHttpRequestClientCredential(url, req);

                // A 404 becomes VehicleNotFoundException and a 500 becomes a generic Exception.
                // Every other status, including 400 and 401, falls through to deserialization.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new VehicleNotFoundException();
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    throw new Exception("Server Error Occurred");
                }
                else
                {
                    var jsonValue = await response.Content.ReadAsStringAsync();
                    PkceInitResp result = JsonConvert.DeserializeObject<PkceInitResp>(jsonValue);

                    return result;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<TspApiKey> Challenge(CodeChallenge codeChallenge)
        {
            try
            {
                string baseUrl = "https://pkce-api.example";
                string resource = "/pkce/challenge";
                var url = baseUrl + resource;
                var response = await PostHttpRequestClientCredential(url, codeChallenge);
                // A 404 becomes KeyNotFoundException, a 401 becomes UnauthorizedAccessException
                // and a 500 becomes a generic Exception, so callers can tell these cases apart by
                // exception type.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new KeyNotFoundException("Device ID was not found");
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new UnauthorizedAccessException();
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    throw new Exception("Server Error occured");
                }
                else
                {
                    // Any other status, for example 400 or 403, is not rejected, and its body is
                    // deserialized as a TspApiKey.
                    var jsonValue = await response.Content.ReadAsStringAsync();
                    TspApiKey result = JsonConvert.DeserializeObject<TspApiKey>(jsonValue);

                    return result;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
