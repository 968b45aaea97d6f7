using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    /// <summary>
    /// Checks whether the app version the user is using is below the recommanded version
    /// </summary>
    public class MinimumRecommendedVersionPromptPageModel : VersionPromptBasePageModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MinimumRecommendedVersionPromptPageModel"/> class.
        /// </summary>
        /// <param name="deviceService">Device service.</param>
        public MinimumRecommendedVersionPromptPageModel(IDeviceService deviceService) : base(deviceService)
        {
        }
    }
}
