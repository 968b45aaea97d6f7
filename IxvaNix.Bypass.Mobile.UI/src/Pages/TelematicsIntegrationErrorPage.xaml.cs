/*
 * Plain content page that shows the telematics integration error layout from its XAML.
 */
namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class TelematicsIntegrationErrorPage : Xamarin.Forms.ContentPage
    {
        public TelematicsIntegrationErrorPage()
        {
            InitializeComponent();
        }
    }
}
