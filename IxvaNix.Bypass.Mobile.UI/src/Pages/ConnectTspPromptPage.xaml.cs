/*
 * A popup page whose XAML bindings read from a page model built for the telematics provider passed
 * to its constructor.
 */
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectTspPromptPage : PopupPage
    {
        public ConnectTspPromptPage(TelematicsProvider provider)
        {
            InitializeComponent();
            // Set after InitializeComponent so the bindings from the XAML resolve against this
            // provider's model.
            BindingContext = new ConnectTspPromptPageModel(provider);
        }
    }
}
