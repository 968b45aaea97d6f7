/*
 * Code-behind for a content view that only loads its markup on construction.
 */
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.ContentViews
{
    public partial class MyView : ContentView
    {
        public MyView()
        {
            InitializeComponent();
        }
    }
}
