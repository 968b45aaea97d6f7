/*
 * Sends one alert event to the alerts service by POSTing it through the base repository's HTTP
 * helper, and throws HttpRequestException for any status other than 200.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Text.Json;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using Serilog;
using IxvaNix.Bypass.Mobile.Core.Helpers;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class AlertEventRepository : BaseRepository, IAlertEventRepository
    {
        public AlertEventRepository(IHttpClientFactoryService clientFactory, IAuthenticationService authenticationService) : base(clientFactory, authenticationService)
        {
            
        }
        public async Task PostEvent(AlertEvent evt)
        {
            string uri = "https://alerts-service.example/events/alert";

            // A freshly constructed CancellationToken can never be cancelled, so the post runs
            // until the HTTP layer completes or fails.
            var response = await PostHttpRequest(uri, evt, new System.Threading.CancellationToken());

            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new HttpRequestException($"Invalid response code received from 'events/bypass' API.  Expected 200 response, but recieved {response.StatusCode}");
            }
            var data = response.Content.ReadAsStringAsync().Result;
        }
    }
}
