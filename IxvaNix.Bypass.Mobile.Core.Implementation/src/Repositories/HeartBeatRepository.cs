/*
 * Posts a vehicle heartbeat to the events service through the base class's POST helper and returns
 * the reply body read back as a HeartBeat.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using Newtonsoft.Json;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class HeartBeatRepository : BaseRepository, IHeartBeatRepository
    {
        public HeartBeatRepository(IHttpClientFactoryService clientFactory, IAuthenticationService authenticationService) : base(clientFactory, authenticationService)
        {
        }

        /// <summary>
        /// The status code is not checked, so an error body is deserialized as a HeartBeat.
        /// Failures return null.
        /// </summary>
        public async Task<HeartBeat> PostHeartBeatVehicle(HeartBeat heartBeat)
        {
            try
            {
                string url = $"https://events-api.example/events/heartbeat";
                var response = await PostHttpRequest(url, heartBeat);
                // Unlike DecisionRepository, no status check sits between the POST and the parse,
                // so whatever body the server sends is handed straight to JsonConvert.
                return JsonConvert.DeserializeObject<HeartBeat>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                // Exceptions from the POST, the body read or the JSON parse all end here, so
                // callers never see an exception and must handle null.
                Serilog.Log.Error(ex, "Error posting heartbeat");
                return null; 
            }
        }
    }
}
