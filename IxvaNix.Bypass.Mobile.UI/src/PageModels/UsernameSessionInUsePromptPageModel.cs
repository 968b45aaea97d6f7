/*
 * Username session-in-use prompt; it adds nothing to SessionPromptBasePageModel beyond an empty
 * constructor.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class UsernameSessionInUsePromptPageModel : SessionPromptBasePageModel
    {
        #region LIFECYCLE
        public UsernameSessionInUsePromptPageModel()
        {
        }
        #endregion LIFECYCLE
    }
}
