/*
 * Starts and stops listening for alerts asynchronously.
 */
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IAlertsListenerService
    {
        Task StartListening();

        Task StopListening();
    }
}
