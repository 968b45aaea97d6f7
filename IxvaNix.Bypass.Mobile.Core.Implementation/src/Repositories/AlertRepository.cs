/*
 * Reads alert and parking data from the alerts read service and keeps a local SQLite copy of alert
 * images. Each of the three query methods builds a relative query string from a location and
 * radius and prefixes it with the read service host. It then deserializes the JSON body into an
 * Alert array, logging and rethrowing any failure. Image sync asks the service for images changed
 * since a start time, taken from global settings or else from the newest stored image. It upserts
 * them into the AlertImage table and then records the sync time. Image lookup by id falls back to
 * one sync when the id is missing locally.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using SQLite;
using Plugin.Connectivity;
using Serilog;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class AlertRepository : BaseRepository, IAlertRepository
    {
        private readonly SQLiteAsyncConnection _sqliteConnection;
        private readonly IAppSettingsService _appSettingsService;

        public AlertRepository(IHttpClientFactoryService clientFactory,
                               IAuthenticationService authenticationService,
                               ISQLiteConnectionService sqliteService,
                               IAppSettingsService appSettingsService) : base(clientFactory, authenticationService)
        {
            _appSettingsService = appSettingsService;

            _sqliteConnection = sqliteService.GetAsyncConnection();
            // Blocks the constructor until CreateTableAsync completes, so every later method can
            // assume the AlertImage table exists.
            AsyncHelper.RunSync(() => _sqliteConnection.CreateTableAsync<AlertImage>());
        }

        public async Task<Alert[]> Get(Geolocation geolocation, int radius)
        {
            string uri = BuildStaticAlertsUri(geolocation, radius);

            try
            {
                var response = await SendHttpRequest("https://alerts-read.example/" + uri, true);
                var data = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<Alert[]>(data);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting alerts");
                throw;
            }
        }

        public async Task<Alert[]> GetInrixAlerts(Geolocation geolocation, double heading, int radius)
        {
            string uri = BuildInrixUri(geolocation, heading, radius);

            try
            {
                var response = await SendHttpRequest("https://alerts-read.example/" + uri, true);
                // A 401 is only logged here; the body is still read and handed to the JSON
                // deserializer, so the caller gets whatever that yields or the exception it
                // throws.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Log.Warning("Unauthorized ERROR while getting Inrix Alerts");
                }
                var data = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<Alert[]>(data);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting Inrix alerts");
                throw;
            }
        }

        public async Task<Alert[]> GetInrixParkingAlerts(Geolocation geolocation, int radius)
        {
            string uri = BuildInrixParkingUri(geolocation, radius);

            try
            {
                var response = await SendHttpRequest("https://alerts-read.example/" + uri, true);
                var data = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<Alert[]>(data);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting Inrix parking alerts");
                throw;
            }
        }

        public async Task SyncDynamicImages(bool forceUpdate = false)
        {
            // Sync start point: the saved AlertSyncTimestamp when it converts to a date, otherwise
            // the newest UpdatedAt in the local table, otherwise DateTime.MinValue when the table
            // is empty.
            DateTime lastUpdatedDateTime = await _appSettingsService.GetGlobalSetting("AlertSyncTimestamp").AsDateTime() ?? await GetLastUpdatedAlertImageTime();

            // DateTime.MinValue maps to double.MaxValue, so a first sync is never throttled.
            // Otherwise the gap is in minutes: a sync 3 minutes ago gives 3, which is under 5, so
            // the method returns early unless forceUpdate is set.
            var diff = lastUpdatedDateTime == DateTime.MinValue
                ? double.MaxValue
                : DateTimeOffset.UtcNow.Subtract(lastUpdatedDateTime).TotalMinutes;

            if(diff < 5 && !forceUpdate)
            {
                Log.Debug("Skipping alert image sync, last sync was less than 5 minutes ago");
                return;
            }

            // T and Z are written as literal characters, so DateTime.MinValue is sent as
            // 0001-01-01T00:00:00Z.
            string uri = $"api/v2/alerts/getalertimages?lastUpdatedDateTime={lastUpdatedDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")}";
            try
            {
                var response = await SendHttpRequest("https://alerts-read.example/" + uri, false);
                var data = await response.Content.ReadAsStringAsync();
                var imageArray = JsonConvert.DeserializeObject<AlertImage[]>(data);
                // InsertOrReplaceAsync replaces a stored row that clashes on its key, so images
                // the service sends again overwrite their rows rather than failing.
                foreach (AlertImage image in imageArray)
                {
                    Log.Debug("Adding dynamic image {0}", image.Name);
                    await _sqliteConnection.InsertOrReplaceAsync(image);
                }

                // The timestamp is saved only after every image is stored. If anything above
                // throws, it stays unchanged and the next sync asks again from the old point.
                await _appSettingsService.SaveGlobalSetting("AlertSyncTimestamp", DateTimeOffset.UtcNow.ToString("o"));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting alert images");
                throw;
            }
        }

        public async Task<DateTime> GetLastUpdatedAlertImageTime()
        {
            // Takes the newest image by UpdatedAt. An empty table yields null, which the
            // null-conditional and ?? turn into DateTime.MinValue.
            return (await _sqliteConnection
                .Table<AlertImage>()
                .OrderByDescending(x => x.UpdatedAt)
                .FirstOrDefaultAsync())?
                .UpdatedAt ?? DateTime.MinValue;
        }

        public async Task<AlertImage[]> GetDynamicImages()
        {
            return await _sqliteConnection
                .Table<AlertImage>()
                .ToArrayAsync();
        }

        public async Task<AlertImage> GetAlertImageById(string id)
        {
            var image = await _sqliteConnection
                .Table<AlertImage>()
                .FirstOrDefaultAsync(x => x.Id == id);

            // On a miss, one unforced sync runs. If the last sync was under 5 minutes ago the sync
            // is skipped, so the second lookup can still return null.
            if (image == null)
            {
                Log.Debug("Alert image {0} not found in local database, syncing", id);
                await SyncDynamicImages();
                image = await _sqliteConnection
                .Table<AlertImage>()
                .FirstOrDefaultAsync(x => x.Id == id);
            }

            return image;
        }

        string BuildStaticAlertsUri(Geolocation loc, int radius)
        {
            return $"api/v2/alerts/getstaticalerts?latitude={ConvertToString(loc.Latitude)}&longitude={ConvertToString(loc.Longitude)}&radius={radius}&dynamicMetadata=true";
        }

        string BuildInrixUri(Geolocation loc, double heading, int radius)
        {
            return $"api/v2/alerts/getdynamicalerts?latitude={ConvertToString(loc.Latitude)}&longitude={ConvertToString(loc.Longitude)}&heading={ConvertToString(heading)}&radius={radius}&dynamicMetadata=true";
        }

        string BuildInrixParkingUri(Geolocation loc, int radius)
        {
            return $"api/v2/parking/getoffstreetparking?latitude={ConvertToString(loc.Latitude)}&longitude={ConvertToString(loc.Longitude)}&radius={radius}&dynamicMetadata=true";
        }

        /// <summary>
        /// Replaces commas so that cultures writing 51.5 as 51,5 still put a dot-decimal number in
        /// the query string.
        /// </summary>
        string ConvertToString(double val) => val.ToString().Replace(",", ".");
    }
}
