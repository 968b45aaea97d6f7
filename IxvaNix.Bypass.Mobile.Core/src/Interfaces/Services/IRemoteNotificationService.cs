using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    /// <summary>
    /// The push registration as the app's services use it: the platform's
    /// IRemoteNotificationCoreService under its service name.
    /// </summary>
    public interface IRemoteNotificationService : IRemoteNotificationCoreService
    {
    }
}
