/*
 * Popup for the recommended-version prompt, bound to whatever page model the caller passes in; on
 * lower-density phones it shrinks its text to named sizes.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class MinimumRecommendedVersionPromptPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private readonly double _density = DeviceDisplay.MainDisplayInfo.Density;
        public MinimumRecommendedVersionPromptPage(object pageModel)
        {
            InitializeComponent();
            BindingContext = pageModel;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Density is read once, when the page is built. For example, a phone at 2.0 takes this
            // branch, while one at 3.0 keeps the XAML font sizes. The check runs again on every
            // size allocation and sets the same values.
            if (_density < 2.7 && Device.Idiom == TargetIdiom.Phone)
            {
                Label0.FontSize = Device.GetNamedSize(NamedSize.Medium, Label0);
                Label1.FontSize = Device.GetNamedSize(NamedSize.Small, Label1);
                Label1.LineHeight = 1.0;
                Button1.FontSize = Device.GetNamedSize(NamedSize.Small, Button1);
                Label2.FontSize = Device.GetNamedSize(NamedSize.Small, Label2);
            }
        }
    }
}
