/*
 * Wraps vehicle calls to the telemetry and session APIs: image download and upload, the vehicle
 * list, a vehicle's device type, and posting TSP info. The read and upload methods log any
 * exception and return null, so callers see null both for missing data and for failures. PostTSP
 * instead lets errors propagate and throws on any non-200 status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using Serilog;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class VehicleRepository : BaseRepository, IVehicleRepository
    {
        public VehicleRepository(IHttpClientFactoryService clientFactory, IAuthenticationService authenticationService) : base(clientFactory, authenticationService)
        {
        }

        public async Task<byte[]> GetVehicleImage(string imageName)
        {
            try
            {
                // The request is awaited, and then the body is read by blocking on Result.
                var resultString = (await SendHttpRequest($"https://telemetry-api.example/VehicleImage/download" +
                $"?id={imageName}", false))
                    .Content.ReadAsStringAsync().Result;

                // The body is a JSON string holding Base64 text, so "AQID" decodes to the bytes 1,
                // 2, 3. A JSON null returns null.
                var res = JsonConvert.DeserializeObject<string>(resultString);
                if (res != null)
                    return Convert.FromBase64String(res);
                else
                    return null;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error getting vehicle image");
                return null;
            }

        }

        public async Task<object> UploadVehicleImage(Stream bytes, string imageName)
        {
            try
            {
                // The image name is placed in the path without escaping.
                var usedRoute = $"https://telemetry-api.example/VehicleImage/" +
                $"upload/{imageName}";

                // The stream is sent as the request body, and the reply's JSON comes back as an
                // untyped object.
                var resultString = (await PosStreamHttpRequest(usedRoute, bytes))
                    .Content.ReadAsStringAsync().Result;
                return JsonConvert.DeserializeObject<object>(resultString);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error uploading vehicle image");
                return null;
            }

        }

        public async Task<List<Vehicle>> GetVehicles()
        {
            try
            {
                var resultString = (await SendHttpRequest("https://telemetry-api.example/vehicles", true))
                    .Content.ReadAsStringAsync().Result;

                // The status code is not checked, so the body is deserialized whatever the status.
                return JsonConvert.DeserializeObject<List<Vehicle>>(resultString);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error getting vehicles");
                return null;
            }
        }

        public async Task<VehicleDeviceType> GetDeviceType(string vin)
        {
            try
            {
                var response = await SendHttpRequest($"https://telemetry-api.example/vehicles/" +
                    $"{vin}/devicetype", true);
                // Only a 200 is parsed. Any other status, including 404, returns null without
                // logging.
                if (response.StatusCode == HttpStatusCode.OK)
                { 
                    return JsonConvert.DeserializeObject<VehicleDeviceType>(response.Content.ReadAsStringAsync().Result);
                }
                return null;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error getting device type for vehicle {vin}", vin);
                return null;
            }
        }

        public async Task PostTSP(TSPInfo evt)
        {
            var path = "https://bypass-api.example/sessions/vehicles/tsp/auth";

            // The TSPInfo object is passed as the POST body.
            var response = await PostHttpRequest(path, evt);

            // Any status other than 200, even another 2xx, is logged and thrown as an
            // HttpRequestException.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Log.Error("Invalid response code received from 'sessions/vehicles/tsp/auth' API.  Expected 200 response, but received {status}", response.StatusCode);
                throw new HttpRequestException($"Invalid response code received from 'events/bypass' API.  Expected 200 response, but received {response.StatusCode}");
            }

            var content = response.Content.ReadAsStringAsync().Result;
        }
    }
}
