/*
 * Generic popup page bound to the page model the caller supplies.
 */
namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class PromptPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PromptPage(object pageModel)
        {
            InitializeComponent();
            BindingContext = pageModel;
        }
    }
}
