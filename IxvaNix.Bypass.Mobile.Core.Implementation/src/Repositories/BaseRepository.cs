/*
 * Provides the shared HTTP helpers the repositories build on: GET, DELETE, JSON POST, multipart
 * upload (optionally gzip-compressed) and JPEG upload, all sent with the current user's access
 * token, plus a GET and a POST sent with the mobile client's token. Each user-token helper checks
 * for internet access, calls OnBeforeRequest so a user exists and an expiring token is refreshed,
 * then reads the user again and asks ClientFactory for a client that carries that token. The
 * client-credential helpers skip OnBeforeRequest and get their token from GetMobileClientToken,
 * which lets one caller at a time renew it. The helpers differ when offline or on failure: some
 * throw, DeleteHttpRequest returns a 404 response, and several log and return null.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Connectivity.Abstractions;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Security;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class BaseRepository
    {
        protected IConnectivity Connectivity;
        protected readonly IHttpClientFactoryService ClientFactory;
        protected readonly IAuthenticationService AuthenticationService;

        /// <summary>
        /// One-slot semaphore so only one caller at a time checks and renews the mobile client
        /// token, and concurrent callers wait instead of each starting authentication. It is an
        /// instance field, so each repository object has its own lock.
        /// </summary>
        private readonly SemaphoreSlim mobileAuthLock = new SemaphoreSlim(1, 1);

        public BaseRepository(IHttpClientFactoryService clientFactory, IAuthenticationService authenticationService)
        {
            ClientFactory = clientFactory;
            AuthenticationService = authenticationService;
        }

        /// <summary>
        /// Offline, this throws before any network or authentication call. Any exception from
        /// client creation or the GET is reported to App Center Crashes and rethrown. A non-success
        /// status comes back as a normal response, so callers must check it. logContent is only
        /// forwarded to the client factory.
        /// </summary>
        public async Task<HttpResponseMessage> SendHttpRequest(string requestUrl, bool logContent = true)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                await OnBeforeRequest();
                // The user is read after OnBeforeRequest has finished, so any re-authentication it
                // started has completed before the token is taken.
                var user = await AuthenticationService.GetCurrentUser();

                // A malformed or relative URL throws here, outside the try, so that failure is not
                // reported to Crashes.
                var uri = new Uri(requestUrl);

                try
                {
                    var httpClient = ClientFactory.GetClient(uri, user.AccessToken, logContent);
                    return await httpClient.GetAsync(requestUrl);
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    throw e;
                }
            }
            else
            {
                throw new Exception("Device offline. Operation terminated.");
            }
        }

        /// <summary>
        /// Unlike the other user-token helpers, this returns a 404 response when offline instead of
        /// throwing, so callers see an offline device as "not found".
        /// </summary>
        public async Task<HttpResponseMessage> DeleteHttpRequest(string url)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                await OnBeforeRequest();
                var user = await AuthenticationService.GetCurrentUser();

                var uri = new Uri(url);

                try
                {
                    var httpClient = ClientFactory.GetClient(uri, user.AccessToken, true);

                    var request = new HttpRequestMessage()
                    {
                        Method = System.Net.Http.HttpMethod.Delete,
                        RequestUri = uri
                    };

                    return await httpClient.SendAsync(request);
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    throw e;
                }
            }
            else
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }
        }

        /// <summary>
        /// Serializes result to UTF-8 JSON and posts it with the user token. Only
        /// OperationCanceledException is caught and rewrapped; any other send failure propagates
        /// unchanged and is not reported to Crashes.
        /// </summary>
        public async Task<HttpResponseMessage> PostHttpRequest(string url, object result, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                await OnBeforeRequest(cancellationToken);
                var user = await AuthenticationService.GetCurrentUser();

                // The request is cancelled by whichever comes first, 60 seconds passing or the
                // caller's token, because both are linked into one source.
                var timeOutToken = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(timeOutToken.Token, cancellationToken);

                var contentAsJson = new StringContent(JsonConvert.SerializeObject(result), Encoding.UTF8, "application/json");

                var uri = new Uri(url);

                try
                {
                    var httpClient = ClientFactory.GetClient(uri, user.AccessToken, true);
                    return await httpClient.PostAsync(url, contentAsJson, cancellationTokenSource.Token);
                }
                catch (OperationCanceledException opEx)
                {
                    Crashes.TrackError(opEx);
                    // This checks only whether the token carried by the exception was cancelled. A
                    // cancellation from the caller's token therefore also gets the timeout
                    // message, and only an exception carrying an uncancelled token gets the second
                    // message.
                    if (opEx.CancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException("Operation cancelled on timeout.", opEx);
                    }
                    else
                    {
                        throw new OperationCanceledException("Operation cancelled for an unknown reason.", opEx);
                    }
                }
            }
            else
            {
                throw new Exception("Device offline. Operation terminated.");
            }
        }

        /// <summary>
        /// Posts json as one multipart form part, gzip-compressed by default. Offline still throws,
        /// and cancellation is rewrapped as in PostHttpRequest. Any other failure is logged and
        /// returns null, so callers must handle a null response.
        /// </summary>
        public async Task<HttpResponseMessage> RestPostFormData(string baseUrl,
                                                         string path,
                                                         string json,
                                                         string contentType = "application/gzip",
                                                         string contentName = "file",
                                                         string filename = "gpsTraceEvent.json.gz",
                                                         bool compress = true,
                                                         CancellationToken cancellationToken = default(CancellationToken))
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                await OnBeforeRequest(cancellationToken);
                var user = await AuthenticationService.GetCurrentUser();

                var timeOutToken = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                var cts = CancellationTokenSource.CreateLinkedTokenSource(timeOutToken.Token, cancellationToken);

                var url = new Uri(new Uri(baseUrl), path);

                var content = new MultipartFormDataContent();
                // The part's content type comes from contentType (default "application/gzip") and
                // is set before compression, so CompressAsync copies it onto the compressed part.
                var body = new StreamContent(new MemoryStream(Encoding.UTF8.GetBytes(json)));
                body.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(contentType);
                if (compress)
                {
                    // Compression must happen before the part is added to the form, because the
                    // returned content replaces body.
                    body = await CompressAsync(body);
                }
                // With the defaults, this adds one part with form field "file" and filename
                // "gpsTraceEvent.json.gz".
                content.Add(body, contentName, filename);

                try
                {
                    var httpClient = ClientFactory.GetClient(url, user.AccessToken, true);

                    var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };

                    // The uncompressed JSON is stored as request property "JSONContent", which
                    // message handlers in the client pipeline can read without decompressing the
                    // body.
                    request.Properties.Add("JSONContent", json);

                    return await httpClient.SendAsync(request, cts.Token);
                }
                catch (OperationCanceledException opEx)
                {
                    Crashes.TrackError(opEx);
                    if (opEx.CancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException("Operation cancelled on timeout.", opEx);
                    }
                    else
                    {
                        throw new OperationCanceledException("Operation cancelled for an unknown reason.", opEx);
                    }
                }
                catch (Exception e)
                {
                    Serilog.Log.Error(e, "Error sending POST HTTP request to {url}", url);
                    return null;
                }
            }
            else
            {
                throw new Exception("Device offline. Operation terminated.");
            }
        }

        /// <summary>
        /// Wraps the caller's stream as one multipart part, field "image", filename "image.jpg",
        /// type image/jpeg. No timeout token is used. A send failure is logged and returns null,
        /// while offline still throws.
        /// </summary>
        public async Task<HttpResponseMessage> PosStreamHttpRequest(string url, Stream stream)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                await OnBeforeRequest();
                var user = await AuthenticationService.GetCurrentUser();

                var uri = new Uri(url);
                var sdkPostContent = new MultipartFormDataContent();
                var streamContent = new StreamContent(stream);
                streamContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("image/jpeg");
                sdkPostContent.Add(streamContent, "image", "image.jpg");

                try
                {
                    var httpClient = ClientFactory.GetClient(uri, user.AccessToken, true);
                    return await httpClient.PostAsync(url, sdkPostContent);
                }
                catch (Exception e)
                {
                    Serilog.Log.Error(e, "Error sending POST HTTP request to {url}", url);
                    return null;
                }
            }
            else
            {
                throw new Exception("Device offline. Operation terminated.");
            }
        }

        /// <summary>
        /// Authenticates as the mobile client rather than the user, so OnBeforeRequest is not
        /// called. Offline throws with a different message than the user-token helpers. Client
        /// creation sits outside the try, so its exceptions propagate, while a failed send is
        /// logged, tracked and returns null.
        /// </summary>
        public async Task<HttpResponseMessage> PostHttpRequestClientCredential(string url, object body)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new Exception("No internet access.");
            }
            var accessToken = await GetMobileClientToken();

            var uri = new Uri(url);

            var httpClient = ClientFactory.GetClient(uri, accessToken, true);

            var emptyPayload = new StringContent(JsonConvert.SerializeObject(body));
            // StringContent defaults to text/plain, so the header is replaced with a plain
            // application/json type that has no charset parameter.
            emptyPayload.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            try
            {
                return await httpClient.PostAsync(url, emptyPayload);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Error sending POST HTTP request to {url}", url);
                Crashes.TrackError(e);
                return null;
            }
        }

        /// <summary>
        /// GET counterpart of PostHttpRequestClientCredential, with the same offline check, token
        /// source and null-on-send-failure behaviour.
        /// </summary>
        public async Task<HttpResponseMessage> SendHttpRequestClientCredential(string url)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new Exception("No internet access.");
            }
            var accessToken = await GetMobileClientToken();

            var uri = new Uri(url);

            var httpClient = ClientFactory.GetClient(uri, accessToken, true);

            try
            {
                return await httpClient.GetAsync(url);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Error sending GET HTTP request to {url}", url);
                Crashes.TrackError(e);
                return null;
            }
        }

        /// <summary>
        /// Called before every user-token request. A missing user is logged, tracked and thrown as
        /// NullReferenceException, which stops the request. When the token needs refreshing, the
        /// "{ALLUSERS}" user is only logged (IsRefreshing false) and keeps its current token. Any
        /// other user is logged and re-authenticated, with the caller's cancellation token passed
        /// through.
        /// </summary>
        protected async Task OnBeforeRequest(CancellationToken token = default(CancellationToken))
        {
            var user = await AuthenticationService.GetCurrentUser();

            if (user == null)
            {
                Serilog.Log.Error("User object is null when attempting to use access token.");
                var e = new NullReferenceException("User object is null when attempting to use access token.");
                Crashes.TrackError(e);

                throw e;
            }

            if (user.AccessTokenNeedsToBeRefreshed)
            {
                if (user.Username == "{ALLUSERS}")
                {
                    Serilog.Log.ForContext("ExpireTime", user.AccessTokenValidUntil).ForContext("IsTSP", true)
                        .ForContext("IsRefreshing", false).Information("User token is expiring during request");
                }
                else
                {
                    Serilog.Log.ForContext("ExpireTime", user.AccessTokenValidUntil).ForContext("IsTSP", false)
                        .ForContext("IsRefreshing", true).Information("User token is expiring during request");
                    await AuthenticationService.ReAuthenticate(user, token);
                }
            }
        }

        /// <summary>
        /// Checks and renews under mobileAuthLock, so concurrent callers authenticate at most once
        /// per expiry. Authentication runs when there is no mobile client or its token needs
        /// refreshing. A failed authentication returns null. The lock is released in finally even
        /// if authentication throws, and waiting for it cannot be cancelled.
        /// </summary>
        private async Task<string> GetMobileClientToken()
        {
            await mobileAuthLock.WaitAsync();
            try
            {
                if (AuthenticationService.MobileClient == null ||
                    AuthenticationService.MobileClient.AccessTokenNeedsToBeRefreshed)
                {
                    //re authenticate
                    Serilog.Log.Warning("Mobile App Is Not Authenticated");
                    var status = await AuthenticationService.AuthenticateMobileClient();
                    if (!status.IsAuthenticated)
                    {
                        Serilog.Log.Warning("Could not authenticate mobile client");
                        return null;
                    }
                }

                // The null-conditional operator yields null instead of throwing if MobileClient is
                // still unset after a reported success.
                return AuthenticationService.MobileClient?.AccessToken;
            }
            finally
            {
                mobileAuthLock.Release();
            }
        }

        /// <summary>
        /// Gzips the content into memory and returns new content that keeps the original content
        /// type and adds Content-Encoding gzip.
        /// </summary>
        private static async Task<StreamContent> CompressAsync(HttpContent content)
        {
            var ms = new MemoryStream();
            // leaveOpen is true because ms must outlive the gzip stream. Disposing the gzip stream
            // at the end of the block writes the gzip trailer before the buffer is used.
            using (var gzipStream = new GZipStream(ms, CompressionMode.Compress, true))
            {
                await content.CopyToAsync(gzipStream);
                await gzipStream.FlushAsync();
            }
            // Rewinds so the StreamContent reads the compressed bytes from the start rather than
            // from the end of the written data.
            ms.Position = 0;

            var compressedContent = new StreamContent(ms)
            {
                Headers =
                {
                    ContentType = content.Headers.ContentType,
                    ContentEncoding = {"gzip"}
                }
            };

            return compressedContent;
        }
    }
}
