/*
 * Fetches app version support with the mobile client's token and deserializes the body whatever
 * the status code. Any failure, including a null response after a failed send or a body that does
 * not parse, is logged and returns null.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class MinAppVersionRepository : BaseRepository, IMinAppVersionRepository
    {
        public MinAppVersionRepository(IHttpClientFactoryService clientFactory, IAuthenticationService authenticationService) : base(clientFactory, authenticationService)
        {
        }

        public async Task<AppVersionSupport> Get()
        {
            try
            {
                var url = $"https://versions-api.example/app/versions";
                var response = await SendHttpRequestClientCredential(url);
                return JsonConvert.DeserializeObject<AppVersionSupport>(response.Content.ReadAsStringAsync().Result);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error getting min app version");
                return null;
            }
        }
    }
}
