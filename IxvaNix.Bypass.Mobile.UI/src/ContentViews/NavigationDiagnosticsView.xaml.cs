/*
 * Code-behind that loads the XAML layout and gives the view its own new view model.
 */
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.ContentViews
{
    public partial class NavigationDiagnosticsView : ContentView
    {
        public NavigationDiagnosticsView()
        {
            InitializeComponent();

            BindingContext = new NavigationDiagnosticsViewModel();
        }
    }
}
