using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    /// <summary>
    /// Class CodeEnterPage.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeEnterPage : PopupPage
    {
       
		/// <summary>
		/// Initializes a new instance of the <see cref="CodeEnterPage"/> class.
		/// </summary>
		public CodeEnterPage(ICoreServices coreServices, INotificationScheduler scheduler)
        {
            InitializeComponent();
            // Each popup instance gets its own CodeEnterPageModel. This is a PopupPage rather than
            // a BasePage, so it has no error bindings or toolbar.
            BindingContext = new CodeEnterPageModel(coreServices, scheduler);
        }
    }
}
