/*
 * Sends a bypass event as JSON with the user-token POST helper and accepts only HTTP 200: any
 * other status, including other 2xx codes such as 201, throws HttpRequestException. Offline,
 * authentication and cancellation exceptions from BaseRepository propagate to the caller.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using System;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;
using System.Net.Http;
using System.Net;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class BypassTransactionRepository : BaseRepository, IBypassTransactionRepository
    {
        public BypassTransactionRepository(IHttpClientFactoryService clientFactory, IAuthenticationService authenticationService) : base(clientFactory, authenticationService)
        {

        }

        public async Task PostTransaction(BypassEvent evt)
        {
            string url = $"https://events-api.example/events/bypass";
            var response = await PostHttpRequest(url, evt);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new HttpRequestException($"Invalid response code received from 'events/bypass' API.  Expected 200 response, but recieved {response.StatusCode}");
            }
            else
            {
                // On success the body is read but its text is discarded, so the method only
                // confirms the call.
                await response.Content.ReadAsStringAsync();
            }
        }
    }
}
