/*
 * Popup asking the user to confirm sign-out, bound to the page model that is passed in.
 */
namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class SignoutConfirmationPromptPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public SignoutConfirmationPromptPage(object pageModel)
        {
            InitializeComponent();
            BindingContext = pageModel;
        }
    }
}
