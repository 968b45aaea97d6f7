/*
 * HTTP pipeline stage that sends through a handler obtained from DependencyService when one is
 * registered, otherwise through a plain HttpClientHandler, and routes every send through
 * HttpMessageHandlerFactory.SendAsync for logging and timing.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using Serilog;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers
{
    public class LoggedHttpMessageHandler : DelegatingHandler
    {
        public bool LogContent { get; }

        public LoggedHttpMessageHandler(bool logContent)
        {
            var nativeHttpMessageHandler = DependencyService.Get<INativeHttpMessageHandler>();

            if (nativeHttpMessageHandler != null)
            {
                InnerHandler = nativeHttpMessageHandler as HttpMessageHandler;
            }
            else
            {
                var nativeHandler = new HttpClientHandler();

                InnerHandler = nativeHandler;
            }

            LogContent = logContent;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Passing base.SendAsync lets the factory time and log around the inner handler's
            // actual send.
            return HttpMessageHandlerFactory.SendAsync(request, cancellationToken, base.SendAsync, LogContent);
        }
    }
}
