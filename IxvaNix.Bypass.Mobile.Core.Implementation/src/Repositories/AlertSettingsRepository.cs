/*
 * Fetches one account's alert settings from an HTTP service and turns the JSON reply into an
 * AlertSetting. The base class sends the request, and the constructor only passes the dependencies
 * on to it.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using Serilog;
using Plugin.Connectivity;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class AlertSettingsRepository : BaseRepository, IAlertSettingsRepository
    {

        public AlertSettingsRepository(IHttpClientFactoryService clientFactory, IAuthenticationService authenticationService) : base(clientFactory, authenticationService)
        {

        }
        /// <summary>
        /// Any failure is logged and returns null instead of throwing, so callers must check for
        /// null.
        /// </summary>
        public async Task<AlertSetting> GetAsync(int accountNumber)
        {
            // The account number goes into the path as written, so account 42 asks for
            // ".../alert/settings/42".
            string uri = $"https://alerts-service.example/alert/settings/{accountNumber}";

            try
            {
                var response = await SendHttpRequest(uri, true);
                // The status code is not checked here, so the body of an error reply is parsed
                // like any other.
                var data = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<AlertSetting>(data);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting alert settings");
                return null;
            }
        }
    }
}
