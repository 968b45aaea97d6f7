/*
 * Popup for the required-version prompt, bound to a page model supplied by the caller. On each
 * size allocation it picks a setter by orientation and idiom. Only the tablet setters change
 * anything: they size the main frame and enlarge text, margins and the button. Phones keep the
 * XAML layout.
 */
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class MinimumRequiredVersionPromptPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public MinimumRequiredVersionPromptPage(object pageModel)
        {
            InitializeComponent();
            BindingContext = pageModel;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Width equal to height counts as portrait; an idiom that is neither phone nor tablet
            // calls no setter.
            if (width > height)
            {
                if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Phone)
                {
                    SetLandscapeUiPhone();
                }
                else if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Tablet)
                {
                    SetLandscapeUiTablet();
                }

            }
            else
            {
                if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Phone)
                {
                    SetPortraitUiPhone();
                }
                else if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Tablet)
                {
                    SetPortraitUiTablet();
                }

            }
        }

        /// <summary>
        /// Empty, so phone landscape uses the layout from the XAML as it stands.
        /// </summary>
        private void SetLandscapeUiPhone()
        {

        }
        /// <summary>
        /// Tablet landscape differs from portrait only in frame width, 570 here versus 500; the
        /// margins, font sizes and button height are identical.
        /// </summary>
        private void SetLandscapeUiTablet()
        {
            MainFrame.WidthRequest = 570;
            // Thickness(36) puts 36 on all four sides; the label margins below use left 36, top 0,
            // right 36, bottom 36.
            MainFrame.Margin = new Xamarin.Forms.Thickness(36);
            Label1.FontSize = 36;
            Label1.Margin = new Xamarin.Forms.Thickness(36, 0, 36, 36);
            Label2.FontSize = 20;
            Label2.Margin = new Xamarin.Forms.Thickness(36, 0, 36, 36);
            Button1.HeightRequest = 86;
            Button1.FontSize = 20;
        }
        private void SetPortraitUiPhone()
        {

        }
        private void SetPortraitUiTablet()
        {
            MainFrame.WidthRequest = 500;
            MainFrame.Margin = new Xamarin.Forms.Thickness(36);
            Label1.FontSize = 36;
            Label1.Margin = new Xamarin.Forms.Thickness(36, 0, 36, 36);
            Label2.FontSize = 20;
            Label2.Margin = new Xamarin.Forms.Thickness(36, 0, 36, 36);
            Button1.HeightRequest = 86;
            Button1.FontSize = 20;
        }
    }
}
