/*
 * A popup bound to the caller's page model that resizes and reflows its frame, text spans and
 * buttons whenever it is laid out. The choice of one of four layout methods depends on orientation
 * (width against height) and device idiom. Any idiom other than phone or tablet leaves the XAML
 * layout untouched.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class VehicleSessionInUsePromptPage : PopupPage
    {
        public VehicleSessionInUsePromptPage(object pageModel)
        {
            InitializeComponent();

            BindingContext = pageModel;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Equal width and height counts as portrait. For example, 400 by 400 takes the
            // portrait branch.
            var isLandscape = width > height;

            if (isLandscape)
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    SetLandscapeUiPhone();
                }
                else if (Device.Idiom == TargetIdiom.Tablet)
                {
                    SetLandscapeUiTablet();
                }
            }
            else
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    SetPortraitUiPhone();
                }
                else if (Device.Idiom == TargetIdiom.Tablet)
                {
                    SetPortraitUiTablet();
                }
            }
        }

        // Landscape UI for phone display sizes
        private void SetLandscapeUiPhone()
        {
            // Fixed width request in device-independent units, used in place of the width declared
            // in XAML.
            MainFrame.WidthRequest = 530;

            // LineHeight is a multiplier of the default line height, so 2 doubles the spacing of
            // both spans.
            Span1.LineHeight = 2;
            Span2.LineHeight = 2;

            // Placing the buttons side by side saves vertical space when the phone is turned
            // sideways.
            ButtonContainer.Orientation = StackOrientation.Horizontal;
        }

        // Landscape UI for tablet display sizes
        private void SetLandscapeUiTablet()
        {
            MainFrame.WidthRequest = 570;

            Label1.FontSize = 36;
            // Thickness order is left, top, right, bottom, so this indents the title 36 units and
            // leaves 36 units below it.
            Label1.Margin = new Thickness(36, 0, 0, 36);
            
            Span1.FontSize = 20;
            Span1.LineHeight = 1.5;

            Span2.FontSize = 20;
            Span2.LineHeight = 1.5;

            Button1.HeightRequest = 60;
            Button1.WidthRequest = 140;
            Button1.FontSize = 20;
            // Button1 gets a left margin and Button2 a right margin, both 36, so the pair lines up
            // with the title's 36-unit indent.
            Button1.Margin = new Thickness(36,0,0,0);

            Button2.HeightRequest = 60;
            Button2.WidthRequest = 250;
            Button2.FontSize = 20;
            Button2.Margin = new Thickness(0, 0, 36, 0);

            ButtonContainer.Orientation = StackOrientation.Horizontal;
        }

        // Portrait UI for phone display sizes
        private void SetPortraitUiPhone()
        {
            // Only the button orientation changes here. Every other property keeps whatever value
            // it had before this call.
            ButtonContainer.Orientation = StackOrientation.Vertical;
        }

        // Portrait UI for tablet display sizes
        private void SetPortraitUiTablet()
        {
            // Sets the same sizes as the tablet landscape layout and differs only in stacking the
            // buttons vertically, so a change to one method usually belongs in both.
            MainFrame.WidthRequest = 570;

            Label1.FontSize = 36;
            Label1.Margin = new Thickness(36, 0, 0, 36);
            
            Span1.FontSize = 20;
            Span1.LineHeight = 1.5;

            Span2.FontSize = 20;
            Span2.LineHeight = 1.5;

            Button1.HeightRequest = 60;
            Button1.WidthRequest = 140;
            Button1.FontSize = 20;
            Button1.Margin = new Thickness(36,0,0,0);

            Button2.HeightRequest = 60;
            Button2.WidthRequest = 250;
            Button2.FontSize = 20;
            Button2.Margin = new Thickness(0, 0, 36, 0);

            ButtonContainer.Orientation = StackOrientation.Vertical;
        }
    }
}
