using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    /// <summary>
    /// Responsible for firing HTTP requests natively per platform.
    /// </summary>
    public interface INativeHttpMessageHandler
    {
        /// <summary>
        /// Sets logging on or off.
        /// </summary>
        /// <param name="logContent"></param>
        /// <returns></returns>
        INativeHttpMessageHandler WithLogging(bool logContent);

        /// <summary>
        /// Configuration setting for automatic decompression.
        /// </summary>
        DecompressionMethods AutomaticDecompression { get; set; }

        /// <summary>
        /// Sends an HTTP request.
        /// </summary>
        /// <param name="request">Request payload.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns></returns>
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken);
    }
}
