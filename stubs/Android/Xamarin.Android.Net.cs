// Stands in for the Android platform: Xamarin.Android.Net.AndroidClientHandler, the phone's network.
// A request for a host ending in ".example" goes to the address in the environment variable
// IXVANIX_BACKEND (e.g. http://127.0.0.1:5080) with its original Host header, same path and query;
// without IXVANIX_BACKEND every request goes out as written. While the phone is offline
// (Phone.Online false) a request fails as on a device without network. Pending requests count as
// main-loop work for MainLoop.WaitUntilIdle.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!Phone.Online)
                throw new HttpRequestException($"Unable to resolve host \"{request.RequestUri?.Host}\": No address associated with hostname");

            var backend = Environment.GetEnvironmentVariable("IXVANIX_BACKEND");
            var uri = request.RequestUri;
            if (!string.IsNullOrEmpty(backend) && uri != null && uri.IsAbsoluteUri && uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
            {
                var target = new Uri(backend);
                request.Headers.Host = uri.IsDefaultPort ? uri.Host : uri.Authority;
                request.RequestUri = new UriBuilder(uri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
            }

            MainLoop.BeginExternal();
            try
            {
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                MainLoop.EndExternal();
            }
        }
    }
}
