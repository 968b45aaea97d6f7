// Stands in for Rg.Plugins.Popup's PopupPage: a ContentPage shown above the current page through
// PopupNavigation; the XAML namespace http://rotorgames.com names it.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Pages")]

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        // Not handled by default: the back button then closes the popup (Popup.SendBackPressed).
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
