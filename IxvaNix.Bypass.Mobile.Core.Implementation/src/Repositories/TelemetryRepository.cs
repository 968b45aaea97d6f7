/*
 * Stores GPS trace points in a local SQLite table and talks to the telemetry API. Points are saved
 * one at a time, read back oldest first in batches and deleted by id. Batches are posted as gzip
 * form data, and a separate method posts an in-motion heartbeat for the current user. Local
 * database errors are reported to App Center Crashes and become return values (false, an empty
 * array or -1) instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Security;
using Serilog;
using SQLite;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class TelemetryRepository : BaseRepository, ITelemetryRepository
    {
        private readonly SQLiteAsyncConnection _sqliteConnection;

        public TelemetryRepository(IHttpClientFactoryService clientFactory, 
            IAuthenticationService authenticationService, 
            ISQLiteConnectionService sqliteService) 
            : base(clientFactory, authenticationService)
        {
            // The table is created synchronously in the constructor, so every later call can
            // assume it exists.
            _sqliteConnection = sqliteService.GetAsyncConnection();
            // CreateTableAsync keeps an existing table, so building the repository again does not
            // drop stored points.
            AsyncHelper.RunSync(async () => await _sqliteConnection.CreateTableAsync<GpsTraceLocation>());
        }

        public async Task<bool> SaveLocalGpsEvent(GpsTraceLocation traceLocation)
        {
            var rowsChanged = 0;
            try
            {
                rowsChanged = await _sqliteConnection.InsertAsync(traceLocation);
            }
            catch (Exception exception)
            {
                Crashes.TrackError(new Exception("Error inserting GpsTraceLocation in SQLite", exception));
            }

            // Returns true only when exactly one row was inserted. A failed insert leaves the
            // count at 0 and gives false.
            return rowsChanged == 1;
        }

        public async Task<GpsTraceLocation[]> GetOldestGpsEvents(int maxEventCount)
        {
            try
            {
                // A zero or negative count returns an empty array without running a query.
                if (maxEventCount <= 0) { return new GpsTraceLocation[0]; }
                // Ordering by Timestamp ascending means that with 500 stored points and
                // maxEventCount 100, the 100 earliest are returned.
                return await _sqliteConnection.Table<GpsTraceLocation>().OrderBy(x => x.Timestamp).Take(maxEventCount).ToArrayAsync();
            }
            catch (Exception exception)
            {
                Crashes.TrackError(new Exception("Error fetching oldest GpsTraceLocations from SQLite", exception));
                return new GpsTraceLocation[0];
            }
        }

        public async Task<int> DeleteLocalGpsEvents(IList<GpsTraceLocation> gpsTraceLocations)
        {
            Log.Debug($"TelemetryRepository.DeleteLocalGpsEvents(Count: {gpsTraceLocations?.Count ?? 0}))");
            // Null or empty input returns 0 without touching the database, which also avoids an
            // empty IN list.
            if (gpsTraceLocations == null || !gpsTraceLocations.Any()) { return 0; }
            try
            {
                // Ids are joined into the statement text, so ids 3, 7 and 9 give DELETE FROM
                // GpsTraceLocation WHERE Id IN (3,7,9).
                var idString = string.Join(",", gpsTraceLocations.Select(x => x.Id));
                var sqlStatement = $"DELETE FROM GpsTraceLocation WHERE Id IN ({idString})";
                var rowsAffected = await _sqliteConnection.ExecuteAsync(sqlStatement, idString);
                // The affected count can be lower than the list size when some rows are already
                // gone, and the caller receives the actual count.
                Log.Debug($"Deleted {rowsAffected} gpsTraceLocations out of {gpsTraceLocations.Count} expected");
                return rowsAffected;
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error deleting GpsTraceLocations from SQLite");
                Crashes.TrackError(new Exception("Error deleting GpsTraceLocations from SQLite", exception));
                // -1 marks a failure, which is distinct from 0 rows deleted.
                return -1;
            }
        }

        public async Task<bool> SendGpsEvents(GpsTraceEvent traceEvent)
        {
            try
            {
                // This method serializes with System.Text.Json, while the other repositories here
                // use Newtonsoft.
                var serializedTraceEvent = JsonSerializer.Serialize(traceEvent);
                
                Log.Debug("Sending Gps events to telemetry api at {TelemetryApiUrl}{Path}", "https://telemetry-api.example/", "api/v1/location/gpslocations");
                // The JSON goes to the base repository with content type application/gzip, field
                // name file and file name gpsTraceEvent.json.gz.
                var response = await RestPostFormData("https://telemetry-api.example/", "api/v1/location/gpslocations", serializedTraceEvent, "application/gzip", "file", "gpsTraceEvent.json.gz");
                var responseContent = await response.Content.ReadAsStringAsync();

                // Any non-success status is logged with the response body, reported to Crashes,
                // and returns false.
                if (!response.IsSuccessStatusCode)
                {
                    Log.Error("Error sending gps trace event to telemetry api at {TelemetryApiUrl}{Path}. Status code: {StatusCode} Response: {Response}", "https://telemetry-api.example/", "api/v1/location/gpslocations", response.StatusCode, responseContent);
                    Crashes.TrackError(new Exception($"Error sending gps trace event to telemetry api at https://telemetry-api.example/api/v1/location/gpslocations. Status code: {response.StatusCode} Response: {responseContent}"));
                    return false;
                }

                return true;
            }
            catch (NullReferenceException ex)
            {
                Log.Error(ex, "Error sending gps trace event to telemetry api as user was probably null");
                return false;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unknown error sending gps trace event to telemetry api");
                Crashes.TrackError(ex);
                return false;
            }
        }

        public async Task SendInMotionHeartbeatEvent()
        {
            try
            {
                // The user's provider and member id form the URL path, so a missing user fails
                // inside the try and is only logged.
                var user = await AuthenticationService.GetCurrentUser();
                var path = $"https://telemetry-api.example/api/v1/telemetry/heartbeat/{user.ExternalProvider}/{user.MemberId}";
                Log.Debug("Sending Hearbeat to telemetry api at " + path + " at " + DateTime.UtcNow);
                // The heartbeat is a POST with a null body.
                var response = await PostHttpRequest(path, null);
                
                // Failures are only logged and reported, and the method returns normally, so
                // callers are never told.
                if (!response.IsSuccessStatusCode)
                {
                    Log.Error($"Error sending Heartbeat event to telemetry api at {path}. Status code: {response.StatusCode}");
                    Crashes.TrackError(new Exception($"Error sending Heartbeat event to telemetry api at {path}. Status code: {response.StatusCode}"));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unknown error sending heartbeat post to telemetry api");
                Crashes.TrackError(ex);
            }
        }
    }
}
