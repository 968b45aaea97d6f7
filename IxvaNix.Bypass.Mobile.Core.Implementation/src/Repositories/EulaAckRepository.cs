/*
 * Posts a EULA acknowledgment with the user-token POST helper and reports the outcome as a bool.
 * True means HTTP 200. Any other status, and every exception including offline, authentication and
 * cancellation, is logged and returns false.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using System;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;
using System.Net.Http;
using System.Net;
using Serilog;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class EulaAckRepository : BaseRepository, IEulaAckRepository
    {
        public EulaAckRepository(IHttpClientFactoryService clientFactory, IAuthenticationService authenticationService) : base(clientFactory, authenticationService)
        {
        }

        public async Task<bool> PostAcknowledgmentInfo(EulaAckInfo info)
        {
            try
            {
                string url = $"https://registry-api.example/api/v1/eula";

                var response = await PostHttpRequest(url, info);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new HttpRequestException($"Invalid response code received from 'api/v1/eula' API.  Expected 200 response, but recieved {response.StatusCode}");
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error posting Eula Ack Info");

                return false;
            }
        }
    }

}
