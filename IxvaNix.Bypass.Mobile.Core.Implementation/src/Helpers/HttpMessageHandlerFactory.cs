/*
 * Wraps an HTTP send with logging: each request gets a GUID id, is logged before sending, is timed
 * around the inner send, and its response status, sizes and duration are logged afterwards. Bodies
 * are logged only when logContent is set and Verbose logging is enabled, and only for JSON
 * content. The two logging steps catch their own exceptions, so a logging failure never fails the
 * request, while a failure in the send itself is logged and rethrown.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using Serilog;
using Serilog.Events;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers
{
    /// <summary>
    /// Provides a helper class to use for logging HTTP messages
    /// </summary>
    public static class HttpMessageHandlerFactory
    {
        public static HttpMessageHandler Get(bool logContent)
        {
            return new LoggedHttpMessageHandler(logContent);
        }

        public static async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken, Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> baseImpl, bool logContent)
        {
            //// Assign a unique ID to each request
            string id = Guid.NewGuid().ToString("D");

            try
            {
                await LogRequest(request, id, logContent);
                
                //// Time the request
                var timer = Stopwatch.StartNew();
                var response = await baseImpl(request, cancellationToken);
                timer.Stop();

                await LogResponse(request, response, id, logContent, timer);

                return response;
            }
            catch (Exception ex)
            {
                // With no response available, the failure is reported at Information level using
                // HttpStatusCode.Unused (306) as its status, so it appears alongside normal
                // completions.
                Log.Information("HTTP {Method} request with id {id} to {url} {statusString}({statusCode})",
                                request.Method.Method, id, request.RequestUri?.GetLeftPart(UriPartial.Path), HttpStatusCode.Unused, (int)HttpStatusCode.Unused);
                Log.Warning(ex, "Error while sending request with id {id} to {path}", id, request.RequestUri?.ToString());
                throw;
            }
        }

        public static async Task LogRequest(HttpRequestMessage request, string id, bool logContent)
        {
            try
            {
                Log.Debug("Sending {Method} request with id {id} to {url}", request.Method.Method, id, request.RequestUri?.ToString());

                // Reading the body costs time and memory, so it happens only when content logging
                // is requested and Verbose is enabled.
                if (logContent && Log.IsEnabled(LogEventLevel.Verbose))
                {
                    var requestContent = "NULL";

                    if (request.Content != null)
                    {
                        if (request.Content?.Headers?.ContentType?.MediaType.Contains("application/json") == true)
                        {
                            // Buffering first lets the body be read here and still be sent
                            // afterwards by the inner handler.
                            await request.Content.LoadIntoBufferAsync();
                            requestContent = await request.Content.ReadAsStringAsync();
                        }
                        else if (request.Content is MultipartFormDataContent && request.Properties.TryGetValue("JSONContent", out var jsonContent))
                        {
                            if (!string.IsNullOrEmpty(jsonContent?.ToString()))
                            {
                                requestContent = jsonContent.ToString();
                            }
                        }

                        Log.Verbose("Request id {id} content: {content}", id, requestContent);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error while logging request");
            }
        }

        public static async Task LogResponse(HttpRequestMessage request, HttpResponseMessage response, string id, bool logContent, Stopwatch stopwatch)
        {
            try
            {
                // A null response also falls back to Unused, so the log line below never
                // dereferences it.
                var status = response?.StatusCode ?? HttpStatusCode.Unused;

                // GetLeftPart(UriPartial.Path) drops the query string from this Information line,
                // while the Debug line in LogRequest logs the full URI.
                Log.ForContext("Request Length", request.Content?.Headers?.ContentLength ?? 0)
                   .ForContext("Response Length", response?.Content?.Headers?.ContentLength ?? 0)
                   .ForContext("DurationMs", stopwatch.ElapsedMilliseconds)
                   .Information("HTTP {Method} request to {url} {statusString}({statusCode})",
                                request.Method.Method, request.RequestUri?.GetLeftPart(UriPartial.Path), status, (int)status);

                if (logContent && Log.IsEnabled(LogEventLevel.Verbose))
                {
                    if (response?.Content?.Headers?.ContentType?.MediaType?.Contains("application/json") == true)
                    {
                        // Buffering keeps the response body readable by the caller after it has
                        // been read here for the log.
                        await response.Content.LoadIntoBufferAsync();
                        Log.Verbose("Response with id {id} content: {content}", id, await response.Content.ReadAsStringAsync());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error while logging response");
            }
        }
    }
}
