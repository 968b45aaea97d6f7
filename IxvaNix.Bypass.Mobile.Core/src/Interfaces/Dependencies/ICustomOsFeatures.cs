/*
 * Contract for an OS-specific action that brings the app to the foreground.
 */
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    public interface ICustomOsFeatures
    {
        Task BringAppToForeground();
    }
}
