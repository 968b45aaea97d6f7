using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    /// <summary>
    /// Checks that whether the app version the user is using is equal or above the required version
    /// </summary>
    public class MinimumRequiredVersionPromptPageModel : VersionPromptBasePageModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MinimumRequiredVersionPromptPageModel"/> class.
        /// </summary>
        /// <param name="deviceService">Device service.</param>
        public MinimumRequiredVersionPromptPageModel(IDeviceService deviceService) : base(deviceService)
        {
        }
    }
}
