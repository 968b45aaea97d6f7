/*
 * Code-behind for a popup page that loads its XAML and then binds it to the page model the caller
 * passes in.
 */
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class TspInitializeMotionPage : PopupPage
    {
        public TspInitializeMotionPage(object pageModel)
        {
            InitializeComponent();

            // The parameter is an untyped object, so XAML bindings resolve against whatever object
            // the caller passes.
            BindingContext = pageModel;
        }
    }
}
