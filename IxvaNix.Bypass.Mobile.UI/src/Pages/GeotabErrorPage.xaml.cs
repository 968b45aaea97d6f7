/*
 * Code-behind for an error page on the centred-content base page; the constructor only loads its
 * XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class GeotabErrorPage : CenteredContentBasePage
    {
        public GeotabErrorPage()
        {
            InitializeComponent();
        }
    }
}
