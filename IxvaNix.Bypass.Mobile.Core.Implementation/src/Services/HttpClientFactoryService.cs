/*
 * Hands out cached HttpClient instances, one per combination of endpoint host, bearer token and
 * content-logging flag, and keeps at most four. The queue records keys in creation order and the
 * dictionary holds the clients.
 */
namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using Serilog;
    using Helpers;
    using Interfaces.Services;

    public class HttpClientFactoryService : IHttpClientFactoryService
    {
        private const int MaxClients = 4;
        private ConcurrentQueue<Tuple<string, string, bool>> _configQueue;
        private ConcurrentDictionary<Tuple<string, string, bool>, HttpClient> _clientDictionary;

        public HttpClientFactoryService()
        {
            _configQueue = new ConcurrentQueue<Tuple<string, string, bool>>();
            _clientDictionary = new ConcurrentDictionary<Tuple<string, string, bool>, HttpClient>();
        }

        public HttpClient GetClient(Uri endpoint, string authToken, bool logContent = true)
        {
            // Only the host goes into the key, so endpoints on the same host with different paths
            // or ports share one client.
            var newKey = new Tuple<string, string, bool>(endpoint.Host, authToken, logContent);
            if (_clientDictionary.TryGetValue(newKey, out var test))
            {
                return test;
            }

            Log.Verbose("Creating HttpClient for {endpoint} and logging {logContent}", endpoint.Host, logContent);
            var client = new HttpClient(HttpMessageHandlerFactory.Get(logContent));

            if (!string.IsNullOrEmpty(authToken))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            }

            _clientDictionary[newKey] = client;
            _configQueue.Enqueue(newKey);

            // Eviction is first-in, first-out by creation, not by use: cache hits return early and
            // never re-queue their key. Example: with four distinct keys cached, a fifth pushes
            // the count to 5, so the first key created is dropped from the dictionary even if it
            // was just used.
            if (_configQueue.Count > MaxClients && _configQueue.TryDequeue(out var oldKey))
            {
                if (oldKey != null && _clientDictionary.ContainsKey(oldKey))
                {
                    _clientDictionary.TryRemove(oldKey, out var oldKeyValue);
                }
            }

            return client;
        }
    }
}
