/*
 * Contract for starting and stopping background location work asynchronously.
 */
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    public interface IGeolocationBackgroundHelper
    {
        Task Start();

        Task Stop();
    }
}
