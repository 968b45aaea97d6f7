/*
 * Sends HTTP requests through an Android native client handler and records each one as a Firebase
 * Performance HTTP metric; it is registered with the Xamarin.Forms DependencyService. The
 * overridden SendAsync goes through SendWithTrackingAsync, which builds a metric from the URL,
 * method and request size, runs the inner send inside PerformanceKt.Trace, then records status
 * code, response size and content type. The explicit INativeHttpMessageHandler.SendAsync calls the
 * base send directly, so requests made that way are not tracked. Tracking errors are only logged
 * as warnings and never fail the request.
 */
using Firebase.Perf;
using Firebase.Perf.Metrics;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Droid.Dependencies;
using IxvaNix.Bypass.Mobile.Droid.Helpers;
using Serilog;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Android.Net;
using Xamarin.Forms;
using Log = Serilog.Log;
using URL = Java.Net.URL;

[assembly: Dependency(typeof(NativeHttpMessageHandler))]
namespace IxvaNix.Bypass.Mobile.Droid.Dependencies
{
    public class NativeHttpMessageHandler : DelegatingHandler, INativeHttpMessageHandler
    {
        private bool _logContent;

        /// <summary>
        /// The AutomaticDecompression property depends on this cast, so the inner handler must stay
        /// an HttpClientHandler, as the AndroidClientHandler from the constructor is; any other
        /// inner handler gives null here and the property throws.
        /// </summary>
        private HttpClientHandler HttpClientHandler => InnerHandler as HttpClientHandler;

        System.Net.DecompressionMethods INativeHttpMessageHandler.AutomaticDecompression
        {
            get => HttpClientHandler.AutomaticDecompression;
            set => HttpClientHandler.AutomaticDecompression = value;
        }

        public NativeHttpMessageHandler() : base(new AndroidClientHandler())
        {
        }

        /// <summary>
        /// Stores the flag and returns this same instance so the call can be chained after
        /// creation.
        /// </summary>
        public INativeHttpMessageHandler WithLogging(bool logContent)
        {
            _logContent = logContent;
            return this;
        }

        Task<HttpResponseMessage> INativeHttpMessageHandler.SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return base.SendAsync(request, cancellationToken);
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return SendWithTrackingAsync(request, cancellationToken);
        }

        protected async Task<HttpResponseMessage> SendWithTrackingAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpMetric metric = StartTracking(request);

            // The response is assigned inside the Trace callback and read after Trace returns, so
            // the returned value depends on that callback having run by then.
            HttpResponseMessage response = null;

            PerformanceKt.Trace(metric, new Function1Impl<HttpMetric>(m =>
            {
                response = AsyncHelper.RunSync(async () =>
                {
                    return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                });

                // Called inside the traced callback after the response is known, so the recorded
                // values belong to the same traced call.
                StopTracking(m, response);
            }));

            return response;
        }

        /// <summary>
        /// Returns null when the Java URL or metric cannot be created; StopTracking then skips
        /// recording, while the request itself still goes ahead.
        /// </summary>
        private HttpMetric StartTracking(HttpRequestMessage request)
        {
            try
            {
                var url = new URL(request.RequestUri.AbsoluteUri);
                var metric = FirebasePerformance.Instance.NewHttpMetric(url, request.Method.Method);

                // The request size is recorded only when the content declares a length, for
                // example a string body whose length header is set.
                if (request.Content?.Headers?.ContentLength is { } contentLength)
                {
                    metric.SetRequestPayloadSize(contentLength);
                }

                return metric;
            }
            catch (System.Exception ex)
            {
                Log.Warning(ex, "URL performance tracking failed for url {Url}", request.RequestUri.AbsoluteUri);
                return null;
            }
        }

        private void StopTracking(HttpMetric metric, HttpResponseMessage response)
        {
            if (metric is null)
            {
                return;
            }

            try
            {
                // The status enum is cast to its numeric code, for example 404 for NotFound.
                metric.SetHttpResponseCode((int)response.StatusCode);

                if (response.Content?.Headers?.ContentLength is { } contentLength)
                {
                    metric.SetResponsePayloadSize(contentLength);
                }

                if (response.Content?.Headers?.ContentType?.MediaType is { } contentType)
                {
                    metric.SetResponseContentType(contentType);
                }
            }
            catch (System.Exception ex)
            {
                Log.Warning(ex, "URL performance tracking failed for url {Url}", response.RequestMessage.RequestUri.AbsoluteUri);
            }
        }
    }
}
