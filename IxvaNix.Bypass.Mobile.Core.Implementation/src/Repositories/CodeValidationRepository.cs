/*
 * Validates a code by posting it with the mobile client's credentials. Every failure ends in a
 * response with IsValidated false rather than an exception, including offline, authentication
 * errors and unreadable JSON.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using Serilog;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class CodeValidationRepository : BaseRepository, ICodeValidationRepository
    {
        public CodeValidationRepository(IHttpClientFactoryService clientFactory, IAuthenticationService authenticationService) : base(clientFactory, authenticationService)
        {
        }

        public async Task<CodeValidationResponse> ValidateCode(CodeValidationRequest validationRequest)
        {
            try
            {
                var response = await PostHttpRequestClientCredential("https://identity-api.example/api/code/validation", validationRequest);

                // If the send failed, PostHttpRequestClientCredential returned null, so reading
                // StatusCode throws and control passes to the catch below.
                if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    Log.Warning("Internal Server Error while validating code. Could not create user.");

                    return new CodeValidationResponse() { IsValidated = false };
                }

                // Statuses other than 500, including 4xx, are not rejected: their body is
                // deserialized as a CodeValidationResponse, and whatever it holds decides the
                // result.
                var jsonContent = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<CodeValidationResponse>(jsonContent);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error validating code");

                return new CodeValidationResponse() { IsValidated = false };
            }
        }
    }
}
