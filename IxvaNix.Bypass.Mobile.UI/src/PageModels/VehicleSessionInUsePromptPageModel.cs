/*
 * Vehicle session-in-use prompt; it adds nothing to SessionPromptBasePageModel beyond an empty
 * constructor.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class VehicleSessionInUsePromptPageModel : SessionPromptBasePageModel
    {
        #region LIFECYCLE
        public VehicleSessionInUsePromptPageModel()
        {
        }
        #endregion LIFECYCLE
    }
}
